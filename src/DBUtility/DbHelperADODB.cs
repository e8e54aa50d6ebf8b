using System;
using ADODB;

namespace OBMEVAN.Data.DBUtility
{
    /// <summary>
    /// An ADO connection to the database that DbHelperSQL works on, for updatable recordsets.
    /// </summary>
    public class DbHelperADODB : IDisposable
    {
        /// <summary>
        /// DbHelperSQL's connection string with the OLE DB provider for SQL Server that ADO needs.
        /// </summary>
        public static string ConnectionString
        {
            get { return "Provider=SQLOLEDB;" + DbHelperSQL.connectionString; }
        }

        private Connection connection = new ConnectionClass();

        public void Open()
        {
            connection.Open(ConnectionString, "", "", 0);
        }

        public void BeginTransaction()
        {
            connection.BeginTrans();
        }

        public void CommitTransaction()
        {
            connection.CommitTrans();
        }

        /// <summary>
        /// An updatable (keyset, optimistic) recordset on this connection.
        /// </summary>
        public Recordset GetRecordSet(string source, CommandTypeEnum commandType)
        {
            Recordset recordset = new RecordsetClass();
            recordset.Open(source, connection, CursorTypeEnum.adOpenKeyset, LockTypeEnum.adLockOptimistic, (int)commandType);
            return recordset;
        }

        public void Close()
        {
            connection.Close();
        }

        /// <summary>
        /// Closes the connection if it is still open.
        /// </summary>
        public void Dispose()
        {
            if (connection.State != 0) Close();
        }
    }
}
