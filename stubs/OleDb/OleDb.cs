// Stand-in for the Jet OLE DB provider (System.Data.OleDb with Microsoft.Jet.OLEDB.4.0), which does not exist off
// Windows. Only the members that cDB (RalriTor/src/RalriTor.cs) calls; the work goes to SQLite through Mono.Data.Sqlite,
// after JetSql has rewritten each Jet statement and JetFunctions has registered the Jet functions.
using System;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbConnection
    {
        internal SqliteConnection Sqlite;

        static OleDbConnection()
        {
            JetFunctions.Register();
        }

        public string ConnectionString { get; set; }

        public void Open()
        {
            Match m = Regex.Match(ConnectionString ?? "", @"Data Source\s*=\s*([^;]*)", RegexOptions.IgnoreCase);
            string strPath = m.Groups[1].Value.Trim().Replace('\\', '/');
            if (!m.Success || !File.Exists(strPath)) throw new Exception("Could not find file '" + strPath + "'.");
            Sqlite = new SqliteConnection("Data Source=" + strPath);
            Sqlite.Open();
            KeepDates();
        }

        // Jet converts text assigned to a Date/Time column into a date and refuses text that is no date: a temporary
        // trigger on each column declared datetime does the same, storing the one form SQLite compares and reads back.
        private void KeepDates()
        {
            string strSQL = "";
            using (SqliteCommand command = new SqliteCommand("select m.name, p.name from sqlite_master m, pragma_table_info(m.name) p where m.type='table' and p.type='datetime'", Sqlite))
            using (SqliteDataReader reader = command.ExecuteReader())
                while (reader.Read())
                    foreach (string strEvent in new[] { "insert", "update" })
                        strSQL += string.Format("create temp trigger [{0}.{1}.{2}] after {2}{3} on main.[{0}] when new.[{1}] is not null begin " +
                            "update [{0}] set [{1}]=coalesce(jetdate(new.[{1}]),raise(abort,'Data type mismatch in criteria expression.')) where rowid=new.rowid; end;",
                            reader.GetString(0), reader.GetString(1), strEvent, strEvent == "update" ? " of [" + reader.GetString(1) + "]" : "");
            if (strSQL != "")
                using (SqliteCommand command = new SqliteCommand(strSQL, Sqlite)) command.ExecuteNonQuery();
        }

        public void Close()
        {
            if (Sqlite != null) Sqlite.Close();
        }

        public OleDbTransaction BeginTransaction(IsolationLevel isolationLevel)
        {
            return new OleDbTransaction(Sqlite.BeginTransaction());
        }
    }

    public class OleDbTransaction
    {
        private SqliteTransaction transaction;

        internal OleDbTransaction(SqliteTransaction transaction)
        {
            this.transaction = transaction;
        }

        public void Commit()
        {
            transaction.Commit();
        }

        public void Rollback()
        {
            transaction.Rollback();
        }
    }

    public class OleDbCommand
    {
        public OleDbConnection Connection { get; set; }
        public OleDbTransaction Transaction { get; set; }
        public string CommandText { get; set; }

        private SqliteCommand Command()
        {
            return new SqliteCommand(JetSql.Rewrite(CommandText), Connection.Sqlite);
        }

        public object ExecuteScalar()
        {
            using (SqliteCommand command = Command()) return command.ExecuteScalar();
        }

        public int ExecuteNonQuery()
        {
            using (SqliteCommand command = Command()) return command.ExecuteNonQuery();
        }
    }

    public class OleDbDataAdapter
    {
        private string strSQL;
        private OleDbConnection connection;

        public OleDbDataAdapter(string strSQL, OleDbConnection connection)
        {
            this.strSQL = strSQL;
            this.connection = connection;
        }

        public int Fill(DataSet dataSet, string srcTable)
        {
            using (SqliteDataAdapter adapter = new SqliteDataAdapter(JetSql.Rewrite(strSQL), connection.Sqlite))
                return adapter.Fill(dataSet, srcTable);
        }
    }

    public class OleDbCommandBuilder
    {
        public string QuoteIdentifier(string unquotedIdentifier, OleDbConnection connection)
        {
            return "[" + unquotedIdentifier + "]";
        }
    }
}
