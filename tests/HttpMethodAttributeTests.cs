/*
 * Checks that each concrete HTTP method attribute reports its own verb and keeps the path it was
 * constructed with unchanged.
 */
namespace Refit.Tests;

public class HttpMethodAttributeTests
{
    [Fact]
    public void EachAttributeCarriesItsMethodAndPath()
    {
        HttpMethodAttribute[] attributes = [new GetAttribute("/a"), new HeadAttribute("/b"), new PostAttribute("/c"), new PutAttribute("/d"), new PatchAttribute("/e")];

        Assert.Equal(["GET /a", "HEAD /b", "POST /c", "PUT /d", "PATCH /e"], attributes.Select(a => $"{a.Method} {a.Path}"));
    }
}
