using Microsoft.AspNetCore.Builder;
using RenleLio.PRIME.DataSync.Config;
using RenleLioApi;

namespace RenleLio.PRIME.DataSync.Tests;

/// <summary>
/// The RenleLio API stand-in on a free loopback port, with the credentials below as its settings.
/// </summary>
public class ApiStub : IAsyncLifetime
{
    public const string ClientId = "tests", ClientSecret = "tests-secret", UserName = "tester", Password = "tester-password";

    private WebApplication app = null!;

    /// <summary>
    /// Read this only after InitializeAsync has run; until then app is null, and before StartAsync
    /// the URL would still show port 0 rather than the bound port.
    /// </summary>
    public string Url => app.Urls.First() + "/";

    public static WebApplication Create() => Stub.Build(["--urls=http://127.0.0.1:0", $"--ClientId={ClientId}",
        $"--ClientSecret={ClientSecret}", $"--UserName={UserName}", $"--Password={Password}"]);

    public static APIConnection Connection(string url, string password = Password) => new APIConnection
    {
        ApiEndpoint = url, ClientId = ClientId, ClientSecret = ClientSecret, UserName = UserName, Password = password
    };

    public async Task InitializeAsync()
    {
        app = Create();
        await app.StartAsync();
    }

    public Task DisposeAsync() => app.StopAsync();
}

[CollectionDefinition("api")]
public class ApiCollection : ICollectionFixture<ApiStub>
{
}
