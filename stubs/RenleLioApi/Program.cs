// Stand-in for the RenleLio meter-reading API and its token server, written from RenleLioClient's
// calls and DTOs: OpenID discovery, the password grant, and the api/app/meter-reading routes over
// readings kept in memory. The credentials it accepts are its own settings (appsettings.json).
// Start: dotnet run --project stubs/RenleLioApi --urls http://127.0.0.1:5080
using System.Collections.Concurrent;
using System.Net;
using System.Text;

namespace RenleLioApi;

public static class Stub
{
    public static void Main(string[] args) => Build(args).Run();

    public static WebApplication Build(string[] args)
    {
        var app = WebApplication.Create(args);
        var tokens = new ConcurrentDictionary<string, bool>();
        var readings = new ConcurrentDictionary<Guid, Reading>();
        string Authority(HttpRequest r) => $"{r.Scheme}://{r.Host}";

        app.Use(async (ctx, next) =>
        {
            var auth = ctx.Request.Headers.Authorization.ToString();
            if (ctx.Request.Path.StartsWithSegments("/api/app/meter-reading")
                && !(auth.StartsWith("Bearer ") && tokens.ContainsKey(auth.Substring(7))))
                ctx.Response.StatusCode = 401;
            else
                await next();
        });

        app.MapGet("/.well-known/openid-configuration", (HttpRequest r) => new
        {
            issuer = Authority(r),
            token_endpoint = Authority(r) + "/connect/token",
            jwks_uri = Authority(r) + "/.well-known/jwks"
        });
        app.MapGet("/.well-known/jwks", () => new { keys = Array.Empty<object>() });

        // Password grant; the client id and secret come url-encoded in a Basic Authorization header.
        app.MapPost("/connect/token", async (HttpRequest r) =>
        {
            var form = await r.ReadFormAsync();
            var basic = r.Headers.Authorization.ToString().Replace("Basic ", "");
            var client = Encoding.UTF8.GetString(Convert.FromBase64String(basic)).Split(':').Select(WebUtility.UrlDecode);
            var cfg = app.Configuration;
            if (form["grant_type"] != "password" || form["username"] != cfg["UserName"] || form["password"] != cfg["Password"]
                || !client.SequenceEqual([cfg["ClientId"], cfg["ClientSecret"]]))
                return Results.BadRequest(new { error = "invalid_grant" });
            var token = Guid.NewGuid().ToString("N");
            tokens[token] = true;
            // The token is never removed from the set, so it stays valid past the stated
            // expires_in of 3600 seconds, which a standard OAuth token server would enforce.
            return Results.Ok(new { access_token = token, token_type = "Bearer", expires_in = 3600 });
        });

        Reading Store(Reading r)
        {
            r.Id = Guid.NewGuid();
            r.CreationTime = DateTime.UtcNow;
            return readings[r.Id] = r;
        }
        Reading Replace(Reading r)
        {
            r.CreationTime = readings[r.Id].CreationTime;
            r.LastModificationTime = DateTime.UtcNow;
            return readings[r.Id] = r;
        }

        var api = app.MapGroup("/api/app/meter-reading");
        api.MapPost("", (Reading r) => Store(r));
        api.MapPost("/batch", (Reading[] rs) => rs.Select(Store).ToList());
        api.MapPut("", (Reading r) => readings.ContainsKey(r.Id) ? Results.Ok(Replace(r)) : Results.NotFound());
        api.MapPut("/batch", (Reading[] rs) =>
            rs.All(r => readings.ContainsKey(r.Id)) ? Results.Ok(rs.Select(Replace).ToList()) : Results.NotFound());
        api.MapGet("/by-meter-id", (Guid meterId, DateTime startTime, DateTime endTime, int maxResultCount) =>
        {
            var found = readings.Values
                .Where(r => r.MeterId == meterId && r.ReadingDate >= startTime && r.ReadingDate <= endTime)
                .OrderBy(r => r.ReadingDate).ToList();
            return new { items = found.Take(maxResultCount), totalCount = found.Count };
        });
        return app;
    }
}

/// <summary>
/// A stored reading; the web defaults name its fields in camelCase, as the client's DTOs do.
/// </summary>
public class Reading
{
    public Guid Id { get; set; }
    public Guid MeterId { get; set; }
    public int Period { get; set; }
    public decimal ActiveEnergyExport { get; set; }
    public decimal ActiveEnergyImport { get; set; }
    public decimal ReactiveEnergyExport { get; set; }
    public decimal ReactiveEnergyImport { get; set; }
    public DateTime ReadingDate { get; set; }
    public DateTime CreationTime { get; set; }
    public DateTime? LastModificationTime { get; set; }
}
