/*
 * Helpers for querying the ERP database and reading menu arguments. RunProbeScript finds a probe
 * script by its attribute name and runs it on a DataContext built from the current environment's
 * connection string. It returns objects rebuilt by an XML serialize-and-read-back of the result.
 * ExecuteSQLQueryIntoTable loads a raw query's rows into a DataTable, and GetMenuArgumentValue
 * picks a named option's value out of a space-separated string.
 */
#region Using Directives

using System;
using System.Data;
using System.Data.Linq;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

#endregion Using Directives

namespace Brironix.ERPAnalyser.Core
{
    public static class Utils
    {
        #region Public Methods

        /// <summary>
        /// Runs the probe script marked [ProbeScript(name)] on the ERP database and hands its result back
        /// through its XML form.
        /// </summary>
        public static T RunProbeScript<T>(string name)
        {
            // First throws when no type in this assembly both derives from ProbeScript<T> and
            // carries a ProbeScript attribute with this exact name.
            Type scriptType = typeof(Utils).Assembly.GetTypes().First(t => typeof(ProbeScript<T>).IsAssignableFrom(t)
                && t.GetCustomAttributes<ProbeScriptAttribute>().Any(a => a.Name == name));
            var script = (ProbeScript<T>)Activator.CreateInstance(scriptType);
            T result;
            using (var db = new DataContext(Settings.Current.CurrentEnvironment.SQLDefaultConnectionString))
            {
                script.Db = db;
                result = script.Run();
            }

            // The round trip runs after the context is disposed, and it hands back freshly
            // deserialized objects rather than the script's own, so T must be XML-serializable.
            var serializer = new XmlSerializer(typeof(T));
            using (var writer = new StringWriter())
            {
                serializer.Serialize(writer, result);
                using (var reader = new StringReader(writer.ToString()))
                {
                    return (T)serializer.Deserialize(reader);
                }
            }
        }

        public static DataTable ExecuteSQLQueryIntoTable(string connectionString, string query, int timeout)
        {
            using (var db = new DataContext(connectionString))
            {
                db.Connection.Open();
                using (var command = db.Connection.CreateCommand())
                {
                    command.CommandText = query;
                    // Passing -1 keeps the command's default timeout.
                    if (timeout != -1)
                    {
                        command.CommandTimeout = timeout;
                    }
                    var table = new DataTable();
                    using (var reader = command.ExecuteReader())
                    {
                        table.Load(reader);
                    }
                    return table;
                }
            }
        }

        /// <summary>
        /// The value that follows -name in a menu's argument string, else null.
        /// </summary>
        public static string GetMenuArgumentValue(string arguments, string name)
        {
            string[] parts = arguments.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            int index = Array.IndexOf(parts, "-" + name);
            // For "-c ACME -u" the parts are [-c, ACME, -u], so name "c" gives ACME, while "u"
            // gives null because nothing follows it and an absent name gives null too.
            return index > -1 && index + 1 < parts.Length ? parts[index + 1] : null;
        }

        #endregion Public Methods
    }
}
