// Stand-in for the VPN service's HTTP API that the app's ApiClient calls: sign-in, token refresh,
// the user's nodes and their VLESS settings, under /v1/, with users and nodes from data.json.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json;

namespace VpnApi;

public record VlessData(string Host, int Port, string UserId, string Encryption, string Flow, string Network,
    string Security, string Sni, string Path, string WsHost);

public record NodeData(string Id, string Name, string ServerAddress, VlessData Vless);

public record UserData(string Email, string Password, List<string> Nodes);

public record ApiData(List<UserData> Users, List<NodeData> Nodes);

public record LoginRequest(string? Email, string? Password);

public record RefreshRequest(string? RefreshToken);

public static class VpnApiServer
{
    private record Session(UserData User, DateTime Expiry);

    /// <summary>
    /// Builds the API. Settings: DataFile (default data.json beside the program) and
    /// TokenLifetimeSeconds (default 3600), from the command line or VPNAPI_ environment variables.
    /// </summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Configuration.AddEnvironmentVariables("VPNAPI_");
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        var app = builder.Build();

        var dataFile = app.Configuration["DataFile"] ?? Path.Combine(AppContext.BaseDirectory, "data.json");
        var data = JsonSerializer.Deserialize<ApiData>(File.ReadAllText(dataFile), JsonSerializerOptions.Web)!;
        var lifetime = TimeSpan.FromSeconds(app.Configuration.GetValue("TokenLifetimeSeconds", 3600));
        var bearers = new ConcurrentDictionary<string, Session>();
        // Each refresh token knows the bearer token issued with it.
        var refreshTokens = new ConcurrentDictionary<string, (UserData User, string Bearer)>();

        IResult Issue(UserData user)
        {
            var bearer = NewToken();
            var refresh = NewToken();
            var expiry = DateTime.UtcNow + lifetime;
            bearers[bearer] = new Session(user, expiry);
            refreshTokens[refresh] = (user, bearer);
            return Ok(new { bearerToken = bearer, bearerExpiry = expiry, refreshToken = refresh });
        }

        UserData? SignedIn(HttpRequest request)
        {
            var header = request.Headers.Authorization.ToString();
            return header.StartsWith("Bearer ")
                && bearers.TryGetValue(header["Bearer ".Length..], out var session)
                && session.Expiry > DateTime.UtcNow
                    ? session.User
                    : null;
        }

        var api = app.MapGroup("/v1");

        api.MapPost("/authentication/login", (LoginRequest body) =>
            data.Users.FirstOrDefault(u => string.Equals(u.Email, body.Email, StringComparison.OrdinalIgnoreCase)) is { } user
            && user.Password == body.Password
                ? Issue(user)
                : Fail(StatusCodes.Status401Unauthorized, "Invalid email or password."));

        // A refresh token is taken out as it is used, so it works once, and the session it renews
        // ends with it: the bearer token issued beside it stops working too.
        api.MapPost("/authentication/refresh-token", (RefreshRequest body) =>
        {
            if (body.RefreshToken is null || !refreshTokens.TryRemove(body.RefreshToken, out var session))
                return Fail(StatusCodes.Status401Unauthorized, "The refresh token is not valid.");
            bearers.TryRemove(session.Bearer, out _);
            return Issue(session.User);
        });

        api.MapGet("/virtualPrivateNetworks/mobile", (HttpRequest request) =>
            SignedIn(request) is { } user
                ? Ok(data.Nodes.Where(n => user.Nodes.Contains(n.Id)).Select(n => new { n.Id, n.Name, n.ServerAddress }))
                : Unauthorized());

        api.MapGet("/virtualPrivateNetworks/{id}/vless-configuration", (string id, HttpRequest request) =>
        {
            if (SignedIn(request) is not { } user) return Unauthorized();
            var node = data.Nodes.FirstOrDefault(n => n.Id == id && user.Nodes.Contains(n.Id));
            if (node is null) return Fail(StatusCodes.Status404NotFound, "No such node.");
            var v = node.Vless;
            return Ok(new
            {
                v.Host, v.Port, v.UserId, v.Encryption, v.Flow, v.Network, v.Security, v.Sni, v.Path, v.WsHost,
                ConnectionUrl = ShareLink(node)
            });
        });

        return app;
    }

    /// <summary>
    /// The vless:// share link: user id at host and port, the non-empty settings as query
    /// parameters, and the node's name as the fragment.
    /// </summary>
    private static string ShareLink(NodeData node)
    {
        var v = node.Vless;
        var query = new (string Key, string Value)[]
            {
                ("encryption", v.Encryption), ("flow", v.Flow), ("security", v.Security), ("sni", v.Sni),
                ("type", v.Network), ("host", v.WsHost), ("path", v.Path)
            }
            .Where(p => !string.IsNullOrEmpty(p.Value))
            .Select(p => $"{p.Key}={Uri.EscapeDataString(p.Value)}");
        return $"vless://{v.UserId}@{v.Host}:{v.Port}?{string.Join("&", query)}#{Uri.EscapeDataString(node.Name)}";
    }

    private static string NewToken() => Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));

    private static IResult Ok(object data) => Results.Json(new { success = true, message = (string?)null, data });

    private static IResult Fail(int status, string message) =>
        Results.Json(new { success = false, message, data = (object?)null }, statusCode: status);

    private static IResult Unauthorized() => Fail(StatusCodes.Status401Unauthorized, "Sign in again.");
}
