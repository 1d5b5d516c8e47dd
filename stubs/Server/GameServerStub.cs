// Stand-in for the game's server: the auth API and the internal match API, in memory, on
// 127.0.0.1:2612. Billing is not rebuilt: a purchase answers unpaid unless a test sets Paid.
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

public class GameServerStub
{
    public const string Url = "http://127.0.0.1:2612";
    private static readonly Dictionary<string, int> Packs = new() { ["usd_5"] = 500, ["usd_20"] = 2200, ["usd_50"] = 6000 };

    private class User { public string username, password; public int cc, rc; }

    private readonly string secret;
    private readonly Dictionary<string, User> users = new();
    private readonly Dictionary<string, User> tokens = new();
    private WebApplication app;

    /// <summary>Billing: false answers every purchase unpaid. Only a test's own call sets it.</summary>
    public bool Paid { get; set; }

    /// <summary>Each match's record, the fields of every accepted PATCH merged in.</summary>
    public Dictionary<int, Dictionary<string, JsonElement>> Matches { get; } = new();

    public GameServerStub(string secret) { this.secret = secret ?? ""; }

    private static IResult Fail(int status, string error) => Results.Json(new { ok = false, error }, statusCode: status);

    private static async Task<JsonElement> Body(HttpContext ctx)
    {
        try { return (await JsonDocument.ParseAsync(ctx.Request.Body)).RootElement; }
        catch (JsonException) { return default; }
    }

    private static string Field(JsonElement body, string name) =>
        body.ValueKind == JsonValueKind.Object && body.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;

    private User Bearer(HttpContext ctx)
    {
        string auth = ctx.Request.Headers.Authorization.ToString();
        return auth.StartsWith("Bearer ") && tokens.TryGetValue(auth.Substring(7), out var user) ? user : null;
    }

    private string NewToken(User user)
    {
        string token = Guid.NewGuid().ToString("N");
        tokens[token] = user;
        return token;
    }

    public async Task StartAsync()
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls(Url);
        app = builder.Build();

        app.MapPost("/auth/register", async ctx =>
        {
            var body = await Body(ctx);
            string name = Field(body, "username"), password = Field(body, "password");
            IResult result;
            lock (users)
            {
                if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(password)) result = Fail(400, "Username and password are required");
                else if (users.ContainsKey(name)) result = Fail(409, "Username is already taken");
                else
                {
                    var user = users[name] = new User { username = name, password = password };
                    result = Results.Json(new { ok = true, token = NewToken(user) });
                }
            }
            await result.ExecuteAsync(ctx);
        });

        app.MapPost("/auth/login", async ctx =>
        {
            var body = await Body(ctx);
            IResult result;
            lock (users)
                result = users.TryGetValue(Field(body, "username") ?? "", out var user) && user.password == Field(body, "password")
                    ? Results.Json(new { ok = true, token = NewToken(user) })
                    : Fail(401, "Invalid username or password");
            await result.ExecuteAsync(ctx);
        });

        app.MapGet("/auth/user", ctx =>
        {
            lock (users)
            {
                var user = Bearer(ctx);
                return (user == null ? Fail(401, "Invalid token")
                    : Results.Json(new { ok = true, user = new { user.username, user.cc, user.rc } })).ExecuteAsync(ctx);
            }
        });

        app.MapGet("/auth/rc-packs", () => Results.Json(new { ok = true, packs = Packs.Select(p => new { id = p.Key, rc = p.Value }) }));

        app.MapPost("/auth/purchase-rc", async ctx =>
        {
            var body = await Body(ctx);
            string pack = Field(body, "pack");
            IResult result;
            bool credited = false;
            lock (users)
            {
                var user = Bearer(ctx);
                if (user == null) result = Fail(401, "Invalid token");
                else if (pack == null || !Packs.ContainsKey(pack)) result = Fail(400, "Unknown pack");
                else if (!Paid) result = Fail(402, "Payment not completed");
                else
                {
                    user.rc += Packs[pack];
                    credited = true;
                    result = Results.Json(new { ok = true });
                }
                Console.WriteLine($"purchase-rc {pack} for {user?.username}: {(credited ? "paid" : "unpaid")}");
            }
            await result.ExecuteAsync(ctx);
        });

        async Task Patch(HttpContext ctx, int id)
        {
            string raw = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
            if (secret == "" || ctx.Request.Headers["X-Dedicated-Server-Secret"] != secret)
            {
                Console.WriteLine($"PATCH {ctx.Request.Path} refused: wrong secret");
                await Fail(401, "Invalid secret").ExecuteAsync(ctx);
                return;
            }
            JsonElement body;
            try { body = JsonDocument.Parse(raw).RootElement; }
            catch (JsonException) { await Fail(400, "Invalid JSON").ExecuteAsync(ctx); return; }
            lock (Matches)
            {
                if (!Matches.TryGetValue(id, out var match)) Matches[id] = match = new();
                foreach (var p in body.EnumerateObject()) match[p.Name] = p.Value.Clone();
            }
            Console.WriteLine($"PATCH {ctx.Request.Path} {raw}");
            await Results.Json(new { ok = true }).ExecuteAsync(ctx);
        }
        app.MapMethods("/internal/match/{id:int}", new[] { "PATCH" }, (HttpContext ctx, int id) => Patch(ctx, id));
        app.MapMethods("/internal/match/{id:int}/winner", new[] { "PATCH" }, (HttpContext ctx, int id) => Patch(ctx, id));

        await app.StartAsync();
    }

    public Task StopAsync() => app.StopAsync();

    /// <summary>Ends when the program is told to stop (Ctrl+C or SIGTERM).</summary>
    public Task WaitForShutdownAsync() => app.WaitForShutdownAsync();
}
