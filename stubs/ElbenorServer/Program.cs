// Starts the Elbenor server stand-in: dotnet run -- --data SampleData/data.json --urls http://127.0.0.1:5080
using ElbenorServer;

var data = args.SkipWhile(a => a != "--data").Skip(1).FirstOrDefault() ?? Path.Combine(AppContext.BaseDirectory, "SampleData", "data.json");
new ServerApp(data).Build(args).Run();
