// Starts the SQL Server stand-in: dotnet run --project stubs/SqlServer -- PORT DATABASE [SCRIPT]
using System;
using System.Threading;
using SqlServerStandIn;

TdsServer server = TdsServer.Start(int.Parse(args[0]), args[1], args.Length > 2 ? args[2] : null);
Console.WriteLine("SQL Server stand-in listening on 127.0.0.1," + server.Port);
Thread.Sleep(Timeout.Infinite);
