// Stand-in for the Access database engine (Jet/ACE) behind System.Data.OleDb, which this machine
// does not have (and Mono's OleDb is not implemented). It holds only the members DataOBJ calls and
// works on SQLite through Microsoft.Data.Sqlite: the connection string's Data Source is the SQLite
// file, and the Access SQL runs as it stands. Access's Format, DatePart and Int are registered as
// functions, & is read as ||, and double-quoted strings as single-quoted ones.
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb
{
    public enum OleDbType
    {
        DBTimeStamp,
        Single,
        VarChar,
    }

    public sealed class OleDbConnection : IDisposable
    {
        internal readonly SqliteConnection Inner;

        public OleDbConnection(string connectionString)
        {
            DbConnectionStringBuilder given = new DbConnectionStringBuilder { ConnectionString = connectionString };
            Inner = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = (string)given["Data Source"] }.ToString());
            Inner.CreateFunction<object, string, string>("Format", Format);
            Inner.CreateFunction<string, string, int>("DatePart", DatePart);
            Inner.CreateFunction<double, double>("Int", Math.Floor);
        }

        public ConnectionState State => Inner.State;

        public void Open() => Inner.Open();

        public void Close() => Inner.Close();

        public void Dispose() => Inner.Dispose();

        /// <summary>
        /// A date (stored as text) takes an Access date format, in which letter case does not
        /// matter and "mm" right after an hour and a colon is the minute; a number takes a .NET
        /// number format such as "00".
        /// </summary>
        private static string Format(object value, string format)
        {
            if (value == null || value is DBNull)
            {
                return null;
            }
            if (value is string text)
            {
                string net = Regex.Replace(format.ToLowerInvariant(), "(?<=hh:)mm", "nn");
                net = net.Replace("mm", "MM").Replace("hh", "HH").Replace("nn", "mm");
                return DateTime.Parse(text, CultureInfo.InvariantCulture).ToString(net, CultureInfo.InvariantCulture);
            }
            return Convert.ToDouble(value, CultureInfo.InvariantCulture).ToString(format, CultureInfo.InvariantCulture);
        }

        private static int DatePart(string interval, string date)
        {
            if (interval != "n")
            {
                throw new NotSupportedException("DatePart interval " + interval);
            }
            return DateTime.Parse(date, CultureInfo.InvariantCulture).Minute;
        }

        internal static string ToSqlite(string access)
        {
            StringBuilder sql = new StringBuilder();
            for (int i = 0; i < access.Length; i++)
            {
                char c = access[i];
                if (c == '\'' || c == '"')
                {
                    int end = access.IndexOf(c, i + 1);
                    sql.Append('\'').Append(access.Substring(i + 1, end - i - 1).Replace("'", "''")).Append('\'');
                    i = end;
                }
                else
                {
                    sql.Append(c == '&' ? "||" : c.ToString());
                }
            }
            return sql.ToString();
        }
    }

    public sealed class OleDbParameter
    {
        /// <summary>SQLite takes the value as it comes, so the type is not kept.</summary>
        public OleDbParameter(string name, OleDbType dataType)
        {
            ParameterName = name;
        }

        public string ParameterName { get; }

        public object Value { get; set; }
    }

    public sealed class OleDbParameterCollection : IEnumerable<OleDbParameter>
    {
        private readonly List<OleDbParameter> items = new List<OleDbParameter>();

        public OleDbParameter this[string parameterName] => items.Find(p => p.ParameterName == parameterName);

        public OleDbParameter Add(OleDbParameter value)
        {
            items.Add(value);
            return value;
        }

        public IEnumerator<OleDbParameter> GetEnumerator() => items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public sealed class OleDbCommand : IDisposable
    {
        private readonly string text;
        private readonly OleDbConnection connection;

        public OleDbCommand(string cmdText, OleDbConnection connection)
        {
            text = cmdText;
            this.connection = connection;
        }

        public OleDbParameterCollection Parameters { get; } = new OleDbParameterCollection();

        public int ExecuteNonQuery()
        {
            using (SqliteCommand command = ToSqlite())
            {
                return command.ExecuteNonQuery();
            }
        }

        internal SqliteCommand ToSqlite()
        {
            SqliteCommand command = connection.Inner.CreateCommand();
            command.CommandText = OleDbConnection.ToSqlite(text);
            foreach (OleDbParameter parameter in Parameters)
            {
                command.Parameters.AddWithValue(parameter.ParameterName, parameter.Value ?? DBNull.Value);
            }
            return command;
        }

        public void Dispose()
        {
        }
    }

    public sealed class OleDbDataAdapter : IDisposable
    {
        private readonly OleDbCommand select;
        private readonly OleDbConnection connection;

        public OleDbDataAdapter(string selectCommandText, OleDbConnection selectConnection)
        {
            select = new OleDbCommand(selectCommandText, selectConnection);
            connection = selectConnection;
        }

        /// <summary>
        /// Like a data adapter, it opens a closed connection for the query and closes it again.
        /// </summary>
        public int Fill(DataSet dataSet, string srcTable)
        {
            bool closed = connection.State == ConnectionState.Closed;
            if (closed)
            {
                connection.Open();
            }
            try
            {
                using (SqliteCommand command = select.ToSqlite())
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    DataTable table = dataSet.Tables.Add(srcTable);
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        table.Columns.Add(table.Columns.Contains(reader.GetName(i)) ? null : reader.GetName(i), typeof(object));
                    }
                    object[] values = new object[reader.FieldCount];
                    while (reader.Read())
                    {
                        reader.GetValues(values);
                        table.Rows.Add(values);
                    }
                    return table.Rows.Count;
                }
            }
            finally
            {
                if (closed)
                {
                    connection.Close();
                }
            }
        }

        public void Dispose()
        {
        }
    }
}
