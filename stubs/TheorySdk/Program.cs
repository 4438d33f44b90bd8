// Stand-in for the theory SDK (see SdkServer.cs): the console front end.
// Usage: TheorySdk SCRIPT.js [PORT]   (PORT defaults to 5555)
// Sends SCRIPT.js, read again at each connection, as the development theory; each line typed is
// sent as a script to execute in that theory; what the game sends back is printed.
using System;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace TheorySdk
{
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            if (args.Length < 1 || args.Length > 2 || args.Length == 2 && !int.TryParse(args[1], out _))
            {
                Console.Error.WriteLine("Usage: TheorySdk SCRIPT.js [PORT]");
                return 2;
            }

            var path = args[0];
            var port = args.Length == 2 ? int.Parse(args[1]) : 5555;

            using (var sdk = new SdkServer(port))
            {
                sdk.Received = (command, data) =>
                {
                    if (command == "Result")
                    {
                        // The data is itself a JSON pair: the id of the ExecuteScript message and the
                        // JSON of its result (null on an error).
                        var result = JsonSerializer.Deserialize<Tuple<long, string>>(data);
                        Console.WriteLine($"Result #{result.Item1}: {result.Item2 ?? "null"}");
                    }
                    else
                    {
                        Console.WriteLine($"{command}: {data}");
                    }
                };

                Console.WriteLine($"Listening on 127.0.0.1:{sdk.Port}. In the game, open the SDK popup and connect to 127.0.0.1, port {sdk.Port}.");

                _ = Task.Run(() =>
                {
                    string line;
                    while ((line = Console.ReadLine()) != null)
                    {
                        if (line.Length == 0)
                            continue;

                        var id = sdk.Send("ExecuteScript", line);
                        Console.WriteLine(id < 0 ? "No game is connected." : $"Sent #{id}.");
                    }
                });

                while (true)
                {
                    await sdk.ServeAsync(File.ReadAllText(path));
                    Console.WriteLine("The game disconnected. Waiting for it to connect again.");
                }
            }
        }
    }
}
