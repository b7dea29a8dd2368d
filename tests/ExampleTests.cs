/*
 * Runs the example program's entry point with the console redirected into a buffer, then checks
 * every line it printed. This verifies the retry, multipart upload, streaming and snake_case key
 * steps end to end against the loopback server.
 */
using System.Reflection;

namespace Refit.Tests;

public class ExampleTests
{
    [Fact]
    public void ExampleRunsAgainstTheLoopbackServer()
    {
        var output = new StringWriter();
        // Saved so the finally block restores the real console even if the entry point throws.
        var console = Console.Out;
        Console.SetOut(output);
        try
        {
            // The entry point waits for the example's asynchronous body to finish.
            Assembly.Load("Refit.Example").EntryPoint!.Invoke(null, [Array.Empty<string>()]);
        }
        finally
        {
            Console.SetOut(console);
        }

        // The split drops blank lines. The retry line reads 3 because the server answers with two
        // 503s before it succeeds. The CSV body is 16 UTF-8 bytes.
        Assert.Equal(
            [
                "Retried GET answered after 3 tries",
                "Uploaded report: report.csv, text/csv, 16 bytes",
                "Streamed Item { Number = 1, Square = 1 }",
                "Streamed Item { Number = 2, Square = 4 }",
                "Streamed Item { Number = 3, Square = 9 }",
                "Stream completed",
                "Query key for UserId: user_id",
                "Query key for pageSize: page_size",
                "Query key for HTTPStatus: http_status",
            ],
            output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
    }
}
