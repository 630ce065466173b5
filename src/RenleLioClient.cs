/*
 * HTTP client for the meter-reading API, with one instance per APIConnection. The constructor
 * blocks on GetAccessToken, which finds the token endpoint through discovery and requests a
 * password-grant token; that bearer token then goes on every later call. Insert, Update and their
 * batch forms send readings as JSON, and GetData fetches one meter's stored readings in a time
 * window. Each request method prints failures to the console instead of throwing.
 */
using Newtonsoft.Json;
using IdentityModel.Client;
using System.Text;
using RenleLio.PRIME.DataSync.DTO;
using RenleLio.PRIME.DataSync.Config;


namespace RenleLio.PRIME.DataSync;

public class RenleLioClient
{
    /// <summary>
    /// Seconds. A request that runs longer ends in a TaskCanceledException, which the request
    /// methods catch.
    /// </summary>
    private const int TIMEOUT = 5;

    private APIConnection connection;
    private HttpClient client;

    public RenleLioClient(APIConnection connection)
    {
        this.connection = connection;
        client = new HttpClient();
        client.BaseAddress = new Uri(connection.ApiEndpoint);
        client.Timeout = TimeSpan.FromSeconds(TIMEOUT);

        // Runs the async token request synchronously, since a constructor cannot await.
        var token = GetAccessToken().GetAwaiter().GetResult().AccessToken;
        if (!string.IsNullOrEmpty(token))
            client.SetBearerToken(token);
        else
            throw new Exception("Error obtaining access token");
    }

    private async Task<TokenResponse> GetAccessToken()
    {
        DiscoveryCache discoveryCache = new DiscoveryCache(connection.ApiEndpoint);
        DiscoveryDocumentResponse disco = await discoveryCache.GetAsync();
        // Password grant using the client and user credentials from the connection, with a fixed
        // scope string.
        var response = await client.RequestPasswordTokenAsync(
            new PasswordTokenRequest()
            {
                Address = disco.TokenEndpoint,
                ClientId = connection.ClientId,
                ClientSecret = connection.ClientSecret,
                UserName = connection.UserName,
                Password = connection.Password,
                Scope = "offline_access Ops"
            }
        );

        // A failed request is not raised as an exception; the caller gets an empty TokenResponse
        // instead.
        if (response.IsError)
            return new TokenResponse();
        else
            return response;
    }

    public async Task Insert(MeterReadingInsert tsv)
    {
        HttpContent content = new StringContent(JsonConvert.SerializeObject(tsv), Encoding.UTF8, "application/json");
        try
        {
            // The path is appended to ApiEndpoint as text, so the endpoint must end with a slash
            // for the URL to be well formed.
            HttpResponseMessage response = await client.PostAsync(connection.ApiEndpoint + "api/app/meter-reading", content);
            response.EnsureSuccessStatusCode();
        }
        catch (TaskCanceledException tce)
        {
            Console.WriteLine(tce.Message);
        }
        catch (Exception ex)
        {
            // The method completes normally either way, so callers learn of a failure only from
            // the console output.
            Console.WriteLine(ex.Message);
        }
    }

    public async Task InsertBatch(MeterReadingInsert[] vals)
    {
        HttpContent content = new StringContent(JsonConvert.SerializeObject(vals), Encoding.UTF8, "application/json");
        try
        {
            // Sends the whole array in one body to the batch route.
            HttpResponseMessage response = await client.PostAsync(connection.ApiEndpoint + "api/app/meter-reading/batch", content);
            response.EnsureSuccessStatusCode();
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    public async Task Update(MeterReadingUpdate tsv)
    {
        HttpContent content = new StringContent(JsonConvert.SerializeObject(tsv), Encoding.UTF8, "application/json");
        try
        {
            // Same route as Insert, but with PUT; the body carries the Id from MeterReadingUpdate.
            HttpResponseMessage response = await client.PutAsync(connection.ApiEndpoint + "api/app/meter-reading", content);
            response.EnsureSuccessStatusCode();
        }
        catch (TaskCanceledException tce)
        {
            Console.WriteLine(tce.Message);
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    public async Task UpdateBatch(MeterReadingUpdate[] vals)
    {
        HttpContent content = new StringContent(JsonConvert.SerializeObject(vals), Encoding.UTF8, "application/json");
        try
        {
            HttpResponseMessage response = await client.PutAsync(connection.ApiEndpoint + "api/app/meter-reading/batch", content);
            response.EnsureSuccessStatusCode();
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
        }
    }

    public async Task<List<MeterReadingResultItem>?> GetData(Guid meterId,DateTime queryFrom,DateTime queryTo)
    {
        try
        {
            // Times use the sortable "s" format, yyyy-MM-ddTHH:mm:ss, and MaxResultCount asks for
            // at most 96 items.
            var requestUrl = $"{connection.ApiEndpoint}api/app/meter-reading/by-meter-id?MeterId={meterId}&StartTime={queryFrom.ToString("s")}&EndTime={queryTo.ToString("s")}&MaxResultCount=96";
            HttpResponseMessage response = await client.GetAsync(requestUrl);
            // An error status throws here and gives null. A body with no "items" field yields
            // the constructor's empty list.
            response.EnsureSuccessStatusCode();
            string result = await response.Content.ReadAsStringAsync();
            // A body of the JSON literal null deserializes to null. Reading Items from it then
            // throws, and the catch turns that into a null result.
            return JsonConvert.DeserializeObject<MeterReadingResult>(result)!.Items;
        }
        catch(Exception ex)
        {
            Console.WriteLine(ex.Message);
            return null;
        }
    }
}
