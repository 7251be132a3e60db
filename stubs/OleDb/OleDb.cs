// Stand-in for System.Data.OleDb, compiled into the exe only off Windows: Mono's OleDb throws
// NotImplementedException. It holds only the members that the project calls, each handed on to the
// matching System.Data.Odbc class; the connection string is passed on as it is (an ODBC string here).
using System.Data;
using System.Data.Odbc;

namespace System.Data.OleDb
{
    public sealed class OleDbConnection : IDisposable
    {
        internal readonly OdbcConnection Odbc;

        public OleDbConnection(string connectionString) { Odbc = new OdbcConnection(connectionString); }

        public void Open() { Odbc.Open(); }

        public void Close() { Odbc.Close(); }

        public OleDbTransaction BeginTransaction() { return new OleDbTransaction(Odbc.BeginTransaction()); }

        public void Dispose() { Odbc.Dispose(); }
    }

    public sealed class OleDbTransaction : IDisposable
    {
        internal readonly OdbcTransaction Odbc;

        internal OleDbTransaction(OdbcTransaction transaction) { Odbc = transaction; }

        public void Commit() { Odbc.Commit(); }

        public void Rollback() { Odbc.Rollback(); }

        public void Dispose() { Odbc.Dispose(); }
    }

    public sealed class OleDbCommand : IDisposable
    {
        internal readonly OdbcCommand Odbc;

        public OleDbCommand(string cmdText, OleDbConnection connection) { Odbc = new OdbcCommand(cmdText, connection.Odbc); }

        public OleDbTransaction Transaction { set { Odbc.Transaction = value == null ? null : value.Odbc; } }

        public OdbcParameterCollection Parameters { get { return Odbc.Parameters; } }

        public int ExecuteNonQuery() { return Odbc.ExecuteNonQuery(); }

        public void Dispose() { Odbc.Dispose(); }
    }

    public sealed class OleDbDataAdapter : IDisposable
    {
        private readonly OdbcDataAdapter odbc;

        public OleDbDataAdapter(OleDbCommand selectCommand) { odbc = new OdbcDataAdapter(selectCommand.Odbc); }

        public int Fill(DataTable dataTable) { return odbc.Fill(dataTable); }

        public void Dispose() { odbc.Dispose(); }
    }
}
