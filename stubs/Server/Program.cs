// Runs the stand-in for the game's server until it is stopped (Ctrl+C).
string secret = null;
for (int i = 0; i + 1 < args.Length; i++)
    if (args[i] == "--secret") secret = args[i + 1];
var server = new GameServerStub(secret);
await server.StartAsync();
Console.WriteLine($"game server stand-in on {GameServerStub.Url}; internal match API {(string.IsNullOrEmpty(secret) ? "refuses every secret (no --secret given)" : "takes the secret given with --secret")}");
await server.WaitForShutdownAsync();
