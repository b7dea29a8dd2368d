namespace Refit;

/// <summary>
/// Identifies an attribute, parameterized or unparameterized, that declares an query parameter to be the query name.
/// </summary>
[AttributeUsage(AttributeTargets.Parameter)]
[System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
public sealed class QueryNameAttribute : Attribute;
