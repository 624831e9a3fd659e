// Stand-in for LINQ to SQL's DataContext (System.Data.Linq), which runs only against SQL Server.
// It reads the [Table] table's [Column] columns from MariaDB through MySqlConnector into objects,
// and the probe's LINQ queries then run over them in memory.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Linq.Mapping;
using System.Linq;
using System.Reflection;
using MySqlConnector;

namespace System.Data.Linq
{
    public class DataContext : IDisposable
    {
        /// <summary>
        /// This stub opens MySQL through MySqlConnector, where LINQ to SQL's DataContext uses
        /// SqlConnection.
        /// </summary>
        public DataContext(string connectionString)
        {
            Connection = new MySqlConnection(connectionString);
        }

        public DbConnection Connection { get; private set; }

        /// <summary>
        /// This stub reads every row at once and queries run in memory, whereas LINQ to SQL returns
        /// a deferred Table&lt;T&gt; translated to SQL.
        /// </summary>
        public IQueryable<T> GetTable<T>() where T : new()
        {
            var table = typeof(T).GetCustomAttribute<TableAttribute>();
            var columns = typeof(T).GetProperties().Where(p => p.IsDefined(typeof(ColumnAttribute))).ToList();
            var rows = new List<T>();
            if (Connection.State != ConnectionState.Open)
                Connection.Open();
            using (var command = Connection.CreateCommand())
            {
                command.CommandText = string.Format("SELECT {0} FROM {1}", string.Join(", ", columns.Select(c => c.Name)), table.Name);
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var row = new T();
                        for (int i = 0; i < columns.Count; i++)
                        {
                            if (!reader.IsDBNull(i))
                                columns[i].SetValue(row, Convert.ChangeType(reader.GetValue(i), columns[i].PropertyType));
                        }
                        rows.Add(row);
                    }
                }
            }
            return rows.AsQueryable();
        }

        public void Dispose()
        {
            Connection.Dispose();
        }
    }
}

namespace System.Data.Linq.Mapping
{
    [AttributeUsage(AttributeTargets.Class)]
    public class TableAttribute : Attribute
    {
        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ColumnAttribute : Attribute
    {
    }
}
