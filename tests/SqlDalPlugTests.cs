/*
 * Checks that loading the SQL data plug into an Application registers a service for each of the 45
 * interfaces in the OBMEVAN.Data.IDAL namespace. It also checks that Load points both database
 * helpers at the application's connection string. A second Load keeps the registered instances,
 * and a later change of the connection string reaches both helpers. UnLoad removes the services,
 * so the next Load registers new ones.
 */
using System;
using System.Linq;
using OBMEVAN.Data.DBUtility;
using OBMEVAN.Data.IDAL;
using OBMEVAN.Framework;
using Xunit;

namespace OBMEVAN.Data.SqlDbDAL.Tests
{
    public class SqlDalPlugTests
    {
        [Fact]
        public void LoadRegistersEveryServiceAndFollowsTheHost()
        {
            Application application = new Application { ConnectionString = Host.ConnectionString };
            SqlDalPlug plug = new SqlDalPlug { Application = application };
            plug.Load();

            Assert.Equal(Host.ConnectionString, DbHelperSQL.connectionString);
            Assert.Equal(Host.ConnectionString, DbHelperSqlDbEx.ConnectionString);
            // Each interface in that namespace must resolve to an object that implements it. The
            // fixed count of 45 fails the test when an interface is added or removed.
            Type[] interfaces = typeof(IAccLevelset).Assembly.GetTypes().Where(t => t.IsInterface && t.Namespace == "OBMEVAN.Data.IDAL").ToArray();
            Assert.Equal(45, interfaces.Length);
            Assert.All(interfaces, t => Assert.IsAssignableFrom(t, application.GetService(t)));
            Assert.IsType<AccLevelsetDal>(application.GetService(typeof(IAccLevelset)));
            Assert.IsType<ReportFieldDAL>(application.GetService(typeof(IReportField)));

            object door = application.GetService(typeof(IAccDoor));
            // Load on a plug that is already loaded keeps the same IAccDoor instance.
            plug.Load();
            Assert.Same(door, application.GetService(typeof(IAccDoor)));

            // Setting the application's connection string updates both static helpers at once. It
            // is restored afterwards so other tests use the test database.
            application.ConnectionString = "Data Source=127.0.0.1,1;User ID=sa;Password=other";
            Assert.Equal(application.ConnectionString, DbHelperSQL.connectionString);
            Assert.Equal(application.ConnectionString, DbHelperSqlDbEx.ConnectionString);
            application.ConnectionString = Host.ConnectionString;

            // After UnLoad the service is gone, and a new Load creates a different instance.
            plug.UnLoad();
            Assert.Null(application.GetService(typeof(IAccDoor)));
            plug.Load();
            Assert.NotSame(door, application.GetService(typeof(IAccDoor)));
            Assert.NotNull(application.GetService(typeof(IAccDoor)));
        }
    }
}
