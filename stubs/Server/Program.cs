// Stand-in of the company's time-entry REST server. Start: dotnet run --project stubs/Server -- --urls http://127.0.0.1:8001
Optimize.Server.ServerApp.Create(args).Run();
