using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using OBMEVAN.Data.DBUtility;
using OBMEVAN.Data.SqlDbDAL;
using OBMEVAN.Framework;
using SqlServerStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OBMEVAN.Data.SqlDbDAL.Tests
{
    /// <summary>
    /// Joins the parts as the example host does: the SQL Server stand-in on a free port with a fresh
    /// database and the schema, a host application, and SqlDalPlug loaded into it.
    /// </summary>
    public static class Host
    {
        public static readonly string ConnectionString;
        public static readonly Application Application;

        static Host()
        {
            string database = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
            TdsServer server = TdsServer.Start(0, database, Path.Combine(AppContext.BaseDirectory, "Schema.sql"));
            ConnectionString = "Data Source=127.0.0.1," + server.Port + ";User ID=sa;Password=standin";
            Application = new Application { ConnectionString = ConnectionString };
            new SqlDalPlug { Application = Application }.Load();
        }

        public static T Service<T>()
        {
            return (T)Application.GetService(typeof(T));
        }

        /// <summary>
        /// Empties every table and restarts its ids.
        /// </summary>
        public static void Reset()
        {
            foreach (string table in new[] { "acc_timeseg", "acc_door", "acc_levelset", "acc_levelset_door_group", "acc_levelset_emp", "FaceTemp", "ReportField" })
            {
                DbHelperSQL.ExecuteSql("truncate table " + table);
            }
        }

        public static void Insert(string table, string columns, params object[] values)
        {
            // Parameter names follow value positions, so values 5 and "x" become @p0 and @p1.
            string[] names = values.Select((value, i) => "@p" + i).ToArray();
            DbHelperSQL.ExecuteSql("insert into " + table + "(" + columns + ") values (" + string.Join(",", names) + ")",
                values.Select((value, i) => new SqlParameter(names[i], value)).ToArray());
        }

        public static int Count(string table, string column, object value)
        {
            // Only the value is passed as a parameter; the table and column names go into the SQL
            // text as given.
            return Convert.ToInt32(DbHelperSQL.GetSingle("select count(1) from " + table + " where " + column + "=@value", new SqlParameter("@value", value)));
        }
    }
}
