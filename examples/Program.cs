using System.Net.Http.Json;
using System.Reactive.Linq;
using System.Text;
using Refit;
using Refit.Stubs;

await using var server = await LoopbackApiServer.StartAsync();

// Retries: the server fails twice with 503 and a Retry-After hint before it answers.
var retry = new HttpRetryOptions { DelayProvider = RetryDelayProviders.RetryAfter };
using var client = new HttpClient(new HttpRetryHandler(retry) { InnerHandler = new HttpClientHandler() })
{
    BaseAddress = server.BaseAddress,
};
var tries = await client.GetStringAsync("flaky/orders?failures=2");
Console.WriteLine($"Retried GET answered after {tries} tries");

// Multipart: a stream part, made into a form-data part.
var report = new StreamPart(new MemoryStream(Encoding.UTF8.GetBytes("id,total\n1,9.50\n")), "report.csv", "text/csv", "report");
using var form = new MultipartFormDataContent { report.ToContent() };
using var echo = await client.PostAsync("echo-multipart", form);
Console.WriteLine($"Uploaded {await echo.Content.ReadAsStringAsync()}");

// Streaming: the JSON items as an observable.
var items = StreamingResponse.ToObservable(() => client.GetFromJsonAsAsyncEnumerable<Item>("items?count=3"));
await items.ForEachAsync(item => Console.WriteLine($"Streamed {item}"));
Console.WriteLine("Stream completed");

// Query keys.
IUrlParameterKeyFormatter keys = new SnakeCaseUrlParameterKeyFormatter();
foreach (var name in new[] { "UserId", "pageSize", "HTTPStatus" })
{
    Console.WriteLine($"Query key for {name}: {keys.Format(name)}");
}

/// <summary>
/// One streamed item.
/// </summary>
internal sealed record Item(int Number, int Square);
