/*
 * Checks that the snake-case key formatter lowercases keys and puts underscores between words,
 * keeping an all-capital run such as HTTP together.
 */
namespace Refit.Tests;

public class SnakeCaseUrlParameterKeyFormatterTests
{
    [Theory]
    [InlineData("UserId", "user_id")]
    [InlineData("pageSize", "page_size")]
    [InlineData("HTTPStatus", "http_status")]
    [InlineData("id", "id")]
    [InlineData("ID", "id")]
    public void FormatsKeysAsSnakeCase(string key, string expected)
    {
        IUrlParameterKeyFormatter formatter = new SnakeCaseUrlParameterKeyFormatter();

        Assert.Equal(expected, formatter.Format(key));
    }
}
