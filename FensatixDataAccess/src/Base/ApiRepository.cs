/*
 * Maps CRUD calls for one entity type onto HTTP requests against a relative endpoint on a supplied
 * HttpClient, exchanging JSON bodies. Reads return the entity or null, while saves, updates and
 * deletes come back as a FensatixResponse parsed from the reply body.
 */
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using Fensatix.Core;

namespace Fensatix.DataAccess.Base;

/// <summary>
/// Repository for performing CRUD operations against an API endpoint using HttpClient.
/// Intended for centralized repository registration with HttpClientFactory.
/// </summary>
public class ApiRepository<T> : IRepository<T> where T : class
{
    private readonly HttpClient _httpClient;
    private readonly string _endpoint;

    /// <summary>
    /// Repository for performing CRUD operations against an API endpoint using HttpClient.
    /// Intended for centralized repository registration with HttpClientFactory.
    /// </summary>
    /// <param name="httpClient">Http client</param>
    /// <param name="endpoint">Api Endpoint</param>
    public ApiRepository(HttpClient httpClient, string endpoint)
    {
        _httpClient = httpClient;
        // Slashes are trimmed from both ends, so "/orders/" becomes "orders" and retrieving id 5
        // requests "orders/5", which the client resolves against its BaseAddress.
        _endpoint = endpoint.Trim('/');
    }

    public async Task<T?> RetrieveAsync(int id)
    {
        var response = await _httpClient.GetAsync($"{_endpoint}/{id}");
        // Any non-success status, including not found, yields null rather than an exception.
        if (!response.IsSuccessStatusCode)
            return null;

        var json = await response.Content.ReadAsStringAsync();
        return JsonSerializer.Deserialize<T>(json, JsonOptions());
    }

    public async Task<FensatixResponse> SaveAsync(T entity)
    {
        var content = ToJsonContent(entity);
        // Save and update both target the bare endpoint, so the entity's identity travels in the
        // body; they differ only by POST versus PUT.
        var response = await _httpClient.PostAsync($"{_endpoint}", content);
        return await ParseFensatixResponse(response);
    }

    public async Task<FensatixResponse> UpdateAsync(T entity)
    {
        var content = ToJsonContent(entity);
        var response = await _httpClient.PutAsync($"{_endpoint}", content);
        return await ParseFensatixResponse(response);
    }

    public async Task<FensatixResponse> DeleteAsync(int id)
    {
        var response = await _httpClient.DeleteAsync($"{_endpoint}/{id}");
        return await ParseFensatixResponse(response);
    }

    /// <summary>
    /// A new options object is built on every call. CamelCase naming with case-insensitive matching
    /// lets lowercase JSON property names bind to C# properties.
    /// </summary>
    private JsonSerializerOptions JsonOptions() =>
        new()
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            PropertyNameCaseInsensitive = true
        };

    /// <summary>
    /// Uses the serializer's default options rather than JsonOptions, so property names keep their
    /// C# casing.
    /// </summary>
    private static StringContent ToJsonContent(T entity) =>
        new(JsonSerializer.Serialize(entity), Encoding.UTF8, "application/json");

    private async Task<FensatixResponse> ParseFensatixResponse(HttpResponseMessage response)
    {
        // A failed status returns a failure response carrying the status code, without reading the
        // body.
        if (!response.IsSuccessStatusCode)
            return new FensatixResponse(false, $"HTTP Error: {response.StatusCode}");

        var raw = await response.Content.ReadAsStringAsync();
        var parsed = JsonSerializer.Deserialize<FensatixResponse>(raw, JsonOptions());

        // A body of JSON null deserializes to null and is turned into a failure response.
        return parsed ?? new FensatixResponse(false, "Invalid response format");
    }
}
