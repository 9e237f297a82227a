// Stands in for SQLite4Unity3d's [Table] (sqlite-net-pcl reads it as its own TableAttribute).
namespace SQLite4Unity3d
{
    public class TableAttribute : SQLite.TableAttribute
    {
        public TableAttribute(string name) : base(name)
        {
        }
    }
}
