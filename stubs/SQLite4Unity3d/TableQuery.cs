// Stands in for SQLite4Unity3d's TableQuery<T>: every row of T's table, read by sqlite-net-pcl.
// sqlite-net matches [Column] by its own attribute type only, so the select names each column
// after the property it fills.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SQLite4Unity3d
{
    public class TableQuery<T> : IEnumerable<T> where T : new()
    {
        private readonly SQLiteConnection connection;
        private readonly string table;

        public TableQuery(SQLiteConnection connection)
        {
            this.connection = connection;
            table = connection.GetMapping<T>().TableName;
        }

        public int Count()
        {
            return connection.ExecuteScalar<int>("select count(*) from \"" + table + "\"");
        }

        public IEnumerator<T> GetEnumerator()
        {
            var present = connection.GetTableInfo(table).Select(i => i.Name).ToList();
            var columns = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanWrite)
                .Select(p => (p.GetCustomAttribute<ColumnAttribute>()?.Name ?? p.Name, p.Name))
                .Where(c => present.Contains(c.Item1))
                .Select(c => "\"" + c.Item1 + "\" as \"" + c.Item2 + "\"");
            return connection.DeferredQuery<T>("select " + string.Join(", ", columns) + " from \"" + table + "\"").GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
