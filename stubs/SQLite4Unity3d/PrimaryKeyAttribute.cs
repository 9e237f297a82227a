// Stands in for SQLite4Unity3d's [PrimaryKey].
namespace SQLite4Unity3d
{
    public class PrimaryKeyAttribute : SQLite.PrimaryKeyAttribute
    {
    }
}
