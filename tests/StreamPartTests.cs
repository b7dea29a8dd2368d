/*
 * Checks that a StreamPart, once turned into content and added to a multipart form, carries its
 * content type, field name and file name, and passes its stream's bytes through unchanged.
 */
using System.Text;

namespace Refit.Tests;

public class StreamPartTests
{
    [Fact]
    public async Task StreamPartBecomesAFormDataPart()
    {
        var part = new StreamPart(new MemoryStream(Encoding.UTF8.GetBytes("a,b\n1,2\n")), "report.csv", "text/csv", "report");
        using var form = new MultipartFormDataContent("boundary");
        form.Add(part.ToContent());

        var body = await form.ReadAsStringAsync();

        Assert.Contains("Content-Type: text/csv", body);
        Assert.Contains("Content-Disposition: form-data; name=\"report\"; filename=\"report.csv\"", body);
        // The bytes sit between the headers' blank line and the closing boundary.
        Assert.Contains("\r\n\r\na,b\n1,2\n\r\n--boundary--", body);
    }
}
