namespace Refit;

/// <summary>
/// Identifies an attribute, parameterized or unparameterized, that declares a
/// query parameter to be the page token of a paginated request.
/// </summary>
[AttributeUsage(AttributeTargets.Parameter)]
[System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
public sealed class PageTokenAttribute : Attribute
{
    /// <summary>
    /// Designates a query parameter as the page token.
    /// </summary>
    public PageTokenAttribute() { }
}
