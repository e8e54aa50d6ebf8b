// Stand-in for ActiveX Data Objects (ADODB), a Windows COM library that no registry here serves:
// just the members that the DALs and DbHelperADODB call. It works over System.Data.SqlClient on
// the database that the connection string names.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Globalization;
using System.Text.RegularExpressions;

namespace ADODB
{
    public enum CommandTypeEnum { adCmdText = 1, adCmdTable = 2, adCmdTableDirect = 512 }

    public enum CursorTypeEnum { adOpenKeyset = 1 }

    public enum LockTypeEnum { adLockOptimistic = 3 }

    public enum SearchDirectionEnum { adSearchForward = 1 }

    public class ConnectionClass : Connection { }

    public class Connection
    {
        internal SqlConnection SqlConnection;

        /// <summary>
        /// Opens the connection; the OLE DB Provider keyword is dropped, the rest goes to SqlClient.
        /// </summary>
        public void Open(string ConnectionString, string UserID, string Password, int Options)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder { ConnectionString = ConnectionString };
            builder.Remove("Provider");
            SqlConnection = new SqlConnection(builder.ConnectionString);
            SqlConnection.Open();
        }

        public int BeginTrans()
        {
            new SqlCommand("begin transaction", SqlConnection).ExecuteNonQuery();
            return 1;
        }

        public void CommitTrans()
        {
            new SqlCommand("commit transaction", SqlConnection).ExecuteNonQuery();
        }

        public void Close()
        {
            SqlConnection.Close();
        }

        /// <summary>
        /// 1 (adStateOpen) while open, else 0 (adStateClosed).
        /// </summary>
        public int State
        {
            get { return SqlConnection != null && SqlConnection.State == ConnectionState.Open ? 1 : 0; }
        }
    }

    public class RecordsetClass : Recordset { }

    /// <summary>
    /// An updatable recordset: the rows are read when it opens; Update writes the fields that were
    /// set on the current row, as an insert after AddNew, else as an update by the first column.
    /// </summary>
    public class Recordset
    {
        private SqlConnection connection;
        private string tableName;
        private DataTable table;
        private int position;
        private DataRow newRow;
        private readonly List<string> changed = new List<string>();

        public Fields Fields
        {
            get { return new Fields(this); }
        }

        public int RecordCount
        {
            get { return table.Rows.Count; }
        }

        public bool EOF
        {
            get { return position >= table.Rows.Count; }
        }

        internal DataRow CurrentRow
        {
            get { return newRow ?? table.Rows[position]; }
        }

        /// <summary>
        /// Source is a table's name, or SQL text when Options is adCmdText; its first table is the one
        /// that Update writes to.
        /// </summary>
        public void Open(object Source, object ActiveConnection, CursorTypeEnum CursorType, LockTypeEnum LockType, int Options)
        {
            connection = ((Connection)ActiveConnection).SqlConnection;
            string source = Source.ToString();
            bool isText = Options == (int)CommandTypeEnum.adCmdText;
            tableName = isText ? Regex.Match(source, @"\bfrom\s+\[?(\w+)", RegexOptions.IgnoreCase).Groups[1].Value : source;
            table = new DataTable();
            new SqlDataAdapter(isText ? source : "select * from [" + source + "]", connection).Fill(table);
            position = 0;
        }

        public void MoveFirst()
        {
            position = 0;
        }

        /// <summary>
        /// Moves from the current row to the next one whose column equals the value in
        /// "Column=value", or to EOF.
        /// </summary>
        public void Find(string Criteria, int SkipRecords, SearchDirectionEnum SearchDirection, object Start)
        {
            string[] parts = Criteria.Split(new[] { '=' }, 2);
            DataColumn column = Column(parts[0].Trim());
            string value = parts[1].Trim().Trim('\'');
            while (!EOF && Convert.ToString(table.Rows[position][column], CultureInfo.InvariantCulture) != value)
            {
                position++;
            }
        }

        public void AddNew(object FieldList, object Values)
        {
            newRow = table.NewRow();
            changed.Clear();
        }

        internal void SetValue(string name, object value)
        {
            DataColumn column = Column(name);
            CurrentRow[column] = value ?? DBNull.Value;
            if (!changed.Contains(column.ColumnName))
            {
                changed.Add(column.ColumnName);
            }
        }

        public void Update(object Fields, object Values)
        {
            DataRow row = CurrentRow;
            SqlCommand cmd = new SqlCommand { Connection = connection };
            List<string> names = new List<string>();
            List<string> sets = new List<string>();
            for (int i = 0; i < changed.Count; i++)
            {
                cmd.Parameters.AddWithValue("@p" + i, row[changed[i]]);
                names.Add("@p" + i);
                sets.Add("[" + changed[i] + "]=@p" + i);
            }
            if (newRow != null)
            {
                cmd.CommandText = "insert into [" + tableName + "] ([" + string.Join("],[", changed) + "]) values (" + string.Join(",", names) + ")";
            }
            else
            {
                cmd.CommandText = "update [" + tableName + "] set " + string.Join(",", sets) + " where [" + table.Columns[0].ColumnName + "]=@key";
                cmd.Parameters.AddWithValue("@key", row[0]);
            }
            cmd.ExecuteNonQuery();
            if (newRow != null)
            {
                table.Rows.Add(newRow);
                position = table.Rows.Count - 1;
                newRow = null;
            }
            changed.Clear();
        }

        public void Close()
        {
            table = null;
        }

        /// <summary>
        /// A column by name, without regard to case.
        /// </summary>
        private DataColumn Column(string name)
        {
            DataColumn column = table.Columns[name];
            if (column == null)
            {
                throw new ArgumentException("Item cannot be found in the collection: " + name);
            }
            return column;
        }
    }

    public class Fields
    {
        private readonly Recordset recordset;

        internal Fields(Recordset recordset)
        {
            this.recordset = recordset;
        }

        public Field this[object Index]
        {
            get { return new Field(recordset, Index.ToString()); }
        }
    }

    public class Field
    {
        private readonly Recordset recordset;
        private readonly string name;

        internal Field(Recordset recordset, string name)
        {
            this.recordset = recordset;
            this.name = name;
        }

        public object Value
        {
            get { return recordset.CurrentRow[name]; }
            set { recordset.SetValue(name, value); }
        }
    }
}
