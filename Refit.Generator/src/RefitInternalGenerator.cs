using System.Collections.Immutable;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace Refit.Generator;

/// <summary>
/// Warns about Refit interfaces that use a name which is not a valid C# identifier.
/// </summary>
[Generator]
public sealed class RefitInternalGenerator : IIncrementalGenerator
{
    private static readonly DiagnosticDescriptor InvalidIdentifier = new(
        "RF001",
        "Refit interface uses an invalid identifier",
        "Refit interface '{0}' uses '{1}', which is not a valid C# identifier",
        "Refit",
        DiagnosticSeverity.Warning,
        isEnabledByDefault: true);

    /// <inheritdoc/>
    public void Initialize(IncrementalGeneratorInitializationContext context)
    {
        var interfaces = context.SyntaxProvider.CreateSyntaxProvider(
            static (node, _) => node is InterfaceDeclarationSyntax,
            static (syntax, cancellationToken) =>
                syntax.SemanticModel.GetDeclaredSymbol(syntax.Node, cancellationToken) as INamedTypeSymbol);

        // Collected so that a partial interface, declared in several places, is reported once.
        context.RegisterSourceOutput(interfaces.Collect(), static (output, symbols) => Report(output, symbols));
    }

    private static void Report(SourceProductionContext output, ImmutableArray<INamedTypeSymbol?> symbols)
    {
        foreach (var symbol in symbols.Distinct<INamedTypeSymbol?>(SymbolEqualityComparer.Default))
        {
            if (symbol is null || !IsRefitInterface(symbol))
            {
                continue;
            }

            var invalidName = MetadataIdentifierValidation.FindInvalidIdentifier(symbol);
            if (invalidName is not null)
            {
                output.ReportDiagnostic(Diagnostic.Create(InvalidIdentifier, symbol.Locations[0], symbol.Name, invalidName));
            }
        }
    }

    /// <summary>
    /// An interface is Refit's when one of its methods, its own or inherited, carries an HTTP method attribute.
    /// </summary>
    private static bool IsRefitInterface(INamedTypeSymbol symbol) =>
        symbol.AllInterfaces.Add(symbol)
            .SelectMany(static type => type.GetMembers().OfType<IMethodSymbol>())
            .Any(static method => method.GetAttributes().Any(static attribute => IsHttpMethodAttribute(attribute.AttributeClass)));

    private static bool IsHttpMethodAttribute(INamedTypeSymbol? type)
    {
        for (var current = type; current is not null; current = current.BaseType)
        {
            if (current.Name == "HttpMethodAttribute" && current.ContainingNamespace.ToDisplayString() == "Refit")
            {
                return true;
            }
        }

        return false;
    }
}
