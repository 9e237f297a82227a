// Stands in for SQLite4Unity3d's [Column]: the column a property is read from (see TableQuery).
namespace SQLite4Unity3d
{
    public class ColumnAttribute : SQLite.ColumnAttribute
    {
        public ColumnAttribute(string name) : base(name)
        {
        }
    }
}
