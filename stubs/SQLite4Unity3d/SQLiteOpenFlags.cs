// Stands in for SQLite4Unity3d's SQLiteOpenFlags (the values of SQLite's SQLITE_OPEN_* flags).
namespace SQLite4Unity3d
{
    [System.Flags]
    public enum SQLiteOpenFlags
    {
        ReadOnly = 1
    }
}
