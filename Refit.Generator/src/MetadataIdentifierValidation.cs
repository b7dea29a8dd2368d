/*
 * Searches an interface's symbols for the first name that is not a valid C# identifier, returning
 * that name or null. The interface is checked first, then each interface it inherits, and within
 * each the type's own name, its ordinary methods and its properties. Every name reached is
 * checked: method, property, parameter and type-parameter names, and, recursively, the types they
 * use, with their type arguments, tuple element names, containing types and namespaces. The search
 * stops at the first hit, so the order of checks decides which name is reported.
 */
using System;
using System.Collections.Immutable;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

namespace Refit.Generator;

internal static class MetadataIdentifierValidation
{
    internal static string? FindInvalidIdentifier(INamedTypeSymbol interfaceSymbol)
    {
        var invalidName = FindInvalidInInterface(interfaceSymbol);
        foreach (var inherited in interfaceSymbol.AllInterfaces)
        {
            // Once a name is found, `??=` skips the call, so later inherited interfaces are not
            // searched.
            invalidName ??= FindInvalidInInterface(inherited);
        }

        return invalidName;
    }

    private static string? FindInvalidInInterface(INamedTypeSymbol interfaceSymbol)
    {
        var invalidName = FindInvalidInType(interfaceSymbol);
        if (invalidName is not null) return invalidName;

        foreach (var member in interfaceSymbol.GetMembers())
        {
            // Only ordinary methods are checked; constructors, accessors and other method kinds
            // fall through to null.
            var memberInvalid = member switch
            {
                IMethodSymbol { MethodKind: MethodKind.Ordinary } method => FindInvalidInMethod(method),
                IPropertySymbol property => FindInvalidInProperty(property),
                _ => null
            };
            if (memberInvalid is not null) return memberInvalid;
        }

        return null;
    }

    private static string? FindInvalidInMethod(IMethodSymbol method)
    {
        if (!SyntaxFacts.IsValidIdentifier(method.Name)) return method.Name;

        return FindInvalidTypeParameter(method.TypeParameters)
            ?? FindInvalidInType(method.ReturnType)
            ?? FindInvalidParameter(method.Parameters);
    }

    private static string? FindInvalidInProperty(IPropertySymbol property)
    {
        // Indexers skip the name check, but their type and parameters are still checked.
        if (!property.IsIndexer && !SyntaxFacts.IsValidIdentifier(property.Name)) return property.Name;

        return FindInvalidInType(property.Type)
            ?? FindInvalidParameter(property.Parameters);
    }

    private static string? FindInvalidParameter(ImmutableArray<IParameterSymbol> parameters)
    {
        foreach (var parameter in parameters)
        {
            if (!SyntaxFacts.IsValidIdentifier(parameter.Name)) return parameter.Name;

            var paramInvalid = FindInvalidInType(parameter.Type);
            if (paramInvalid is not null) return paramInvalid;
        }

        return null;
    }

    private static string? FindInvalidTypeParameter(ImmutableArray<ITypeParameterSymbol> typeParameters)
    {
        foreach (var parameter in typeParameters)
        {
            if (!SyntaxFacts.IsValidIdentifier(parameter.Name)) return parameter.Name;
        }

        return null;
    }

    /// <summary>
    /// Arrays and pointers are unwrapped to their element type; any other symbol kind not listed
    /// yields null.
    /// </summary>
    private static string? FindInvalidInType(ITypeSymbol type) => type switch
    {
        IArrayTypeSymbol array => FindInvalidInType(array.ElementType),
        IPointerTypeSymbol pointer => FindInvalidInType(pointer.PointedAtType),
        ITypeParameterSymbol typeParameter => SyntaxFacts.IsValidIdentifier(typeParameter.Name) ? null : typeParameter.Name,
        INamedTypeSymbol named => FindInvalidInNamedType(named),
        _ => null
    };

    private static string? FindInvalidInNamedType(INamedTypeSymbol named)
    {
        // Unresolved (error) types are never reported, even if their name is not an identifier.
        if (named.TypeKind == TypeKind.Error) return null;
        if (!SyntaxFacts.IsValidIdentifier(named.Name)) return named.Name;

        // Tuple element names are checked before the type arguments.
        if (named.IsTupleType)
        {
            var invalidElement = FindInvalidTupleElement(named.TupleElements);
            if (invalidElement is not null) return invalidElement;
        }

        foreach (var typeArgument in named.TypeArguments)
        {
            var typeArgInvalid = FindInvalidInType(typeArgument);
            if (typeArgInvalid is not null) return typeArgInvalid;
        }

        // Checking walks outward: a nested type checks its containing types, and the outermost one
        // checks its namespace. For `Outer.Inner<T>`, that is `Inner`, then `T`, then `Outer`,
        // then each namespace segment.
        return named.ContainingType != null
            ? FindInvalidInNamedType(named.ContainingType)
            : FindInvalidNamespace(named.ContainingNamespace);
    }

    private static string? FindInvalidTupleElement(ImmutableArray<IFieldSymbol> elements)
    {
        foreach (var element in elements)
        {
            if (!SyntaxFacts.IsValidIdentifier(element.Name)) return element.Name;
        }

        return null;
    }

    private static string? FindInvalidNamespace(INamespaceSymbol? ns)
    {
        // Namespaces are checked from innermost outward; a null namespace or the global namespace
        // ends the loop.
        for (var current = ns; current is { IsGlobalNamespace: false }; current = current.ContainingNamespace)
        {
            if (!SyntaxFacts.IsValidIdentifier(current.Name)) return current.Name;
        }

        return null;
    }
}
