// Stands in for SQLite4Unity3d's SQLiteConnection, over sqlite-net-pcl (SQLite.SQLiteConnection).
namespace SQLite4Unity3d
{
    public class SQLiteConnection : SQLite.SQLiteConnection
    {
        public SQLiteConnection(string databasePath, SQLiteOpenFlags openFlags, bool storeDateTimeAsTicks = false)
            : base(databasePath, (SQLite.SQLiteOpenFlags)openFlags, storeDateTimeAsTicks)
        {
        }

        public new TableQuery<T> Table<T>() where T : new()
        {
            return new TableQuery<T>(this);
        }
    }
}
