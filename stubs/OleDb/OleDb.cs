// Stand-in for the Jet OLE DB provider (System.Data.OleDb with Microsoft.Jet.OLEDB.4.0), which does not exist off
// Windows. Only the members that cDB (001_part/src/RalriTor.cs) calls; the work goes to SQLite through Mono.Data.Sqlite,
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
