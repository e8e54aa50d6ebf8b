// An example host: does the host application's part and no more. It loads SqlDalPlug against the
// database that the connection string in its argument names, and prints the access levels.
using System;
using System.Data;
using OBMEVAN.Data.IDAL;
using OBMEVAN.Data.SqlDbDAL;
using OBMEVAN.Framework;

Application application = new Application { ConnectionString = args[0] };
SqlDalPlug plug = new SqlDalPlug { Application = application };
plug.Load();

IAccLevelset levels = (IAccLevelset)application.GetService(typeof(IAccLevelset));
Console.WriteLine("id\tlevel_name\ttimeseg_name");
foreach (DataRow row in levels.GetList("").Tables[0].Rows)
{
    Console.WriteLine("{0}\t{1}\t{2}", row["id"], row["level_name"], row["timeseg_name"]);
}
