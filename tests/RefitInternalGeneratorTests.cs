/*
 * Checks that RefitInternalGenerator reports RF001 for Refit interfaces that reach an invalid
 * identifier through inherited members. The reference assembly is emitted with reflection because
 * its hyphenated names can't be written in C#. Each test compiles a small source against that
 * assembly and Refit, runs the generator the way a build loads it, and compares the diagnostics as
 * formatted strings.
 */
using System.Reflection;
using System.Reflection.Emit;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Diagnostics;
using Refit.Generator;

namespace Refit.Tests;

public class RefitInternalGeneratorTests
{
    /// <summary>
    /// Interfaces whose names C# source cannot write, as another compiler may have emitted them.
    /// </summary>
    static readonly MetadataReference Remote = EmitRemoteInterfaces();

    /// <summary>
    /// Saved to bytes and referenced from memory, so no file is written.
    /// </summary>
    static MetadataReference EmitRemoteInterfaces()
    {
        const TypeAttributes Interface = TypeAttributes.Public | TypeAttributes.Interface | TypeAttributes.Abstract;
        // Interface members must be abstract and virtual; NewSlot gives each member its own slot
        // rather than an override.
        const MethodAttributes Member = MethodAttributes.Public | MethodAttributes.Abstract | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.NewSlot;
        var assembly = new PersistedAssemblyBuilder(new AssemblyName("Remote"), typeof(object).Assembly);
        var module = assembly.DefineDynamicModule("Remote");
        // A class with a hyphenated name, used only as a type argument and an array element type,
        // so the generator has to look inside constructed types to find it.
        var badType = module.DefineType("Remote.Bad-Type", TypeAttributes.Public);
        badType.DefineDefaultConstructor(MethodAttributes.Public);

        // Defines an interface with one method. A given parameter name goes on position 1, because
        // 0 is the return value, and inherits adds a base interface.
        TypeBuilder Define(string typeName, string methodName, Type returnType, Type[] parameters, string? parameterName = null, Type? inherits = null)
        {
            var type = module.DefineType(typeName, Interface, null, inherits is null ? [] : [inherits]);
            var method = type.DefineMethod(methodName, Member, returnType, parameters);
            if (parameterName is not null)
                method.DefineParameter(1, ParameterAttributes.None, parameterName);
            type.CreateType();
            return type;
        }

        Define("Remote.IBadName", "bad-name", typeof(void), []);
        Define("Remote.IClean", "Ping", typeof(void), []);
        // The bad class appears only inside List<> here and only inside an array on the next line.
        Define("Remote.IBadArgument", "Items", typeof(List<>).MakeGenericType(badType), []);
        Define("Remote.IBadArray", "Items", badType.MakeArrayType(), []);
        Define("Remote.IBadParameter", "Send", typeof(void), [typeof(int)], "bad-param");
        // The inner Define runs first, so bad-ns.IRemote exists before IBadNamespace names it as a
        // base; its namespace is the invalid part.
        Define("Remote.IBadNamespace", "Ping", typeof(void), [], inherits: Define("bad-ns.IRemote", "Pong", typeof(void), []));
        // Created last, after the interfaces that refer to it.
        badType.CreateType();

        using var image = new MemoryStream();
        assembly.Save(image);
        return MetadataReference.CreateFromImage(image.ToArray());
    }

    /// <summary>The compiler's own loader for an analyzer assembly on disk.</summary>
    sealed class Loader : IAnalyzerAssemblyLoader
    {
        /// <summary>
        /// Nothing needs resolving; the generator assembly is loaded straight from its path.
        /// </summary>
        public void AddDependencyLocation(string fullPath) { }
        public Assembly LoadFromPath(string fullPath) => Assembly.LoadFrom(fullPath);
    }

    /// <summary>
    /// Returns each generator diagnostic as "Id Severity: message".
    /// </summary>
    static List<string> Run(string source)
    {
        var runtime = Path.GetDirectoryName(typeof(object).Assembly.Location)!;
        // Keeps only the framework assemblies in the runtime's own directory from the trusted
        // list. It then adds Refit, for the attributes, and the emitted remote assembly.
        var references = ((string)AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES")!).Split(Path.PathSeparator)
            .Where(path => Path.GetDirectoryName(path) == runtime)
            .Select(path => (MetadataReference)MetadataReference.CreateFromFile(path))
            .Append(MetadataReference.CreateFromFile(typeof(GetAttribute).Assembly.Location))
            .Append(Remote);
        // The prepended usings let test sources write Task and Get unqualified.
        var compilation = CSharpCompilation.Create(
            "Api",
            [CSharpSyntaxTree.ParseText("using System.Threading.Tasks; using Refit;\n" + source)],
            references,
            new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
        // An empty diagnostic list would mean nothing if the source failed to compile, so compile
        // errors fail the test here.
        Assert.Empty(compilation.GetDiagnostics().Where(d => d.Severity == DiagnosticSeverity.Error));

        // Loaded as the compiler loads an analyzer reference, so the test sees what a build sees.
        var generators = new AnalyzerFileReference(typeof(RefitInternalGenerator).Assembly.Location, new Loader())
            .GetGenerators(LanguageNames.CSharp);
        var result = CSharpGeneratorDriver.Create(generators).RunGenerators(compilation).GetRunResult();

        // The generator only reports; any generated source fails the test.
        Assert.All(result.Results, r => Assert.Empty(r.GeneratedSources));
        return result.Diagnostics.Select(d => $"{d.Id} {d.Severity}: {d.GetMessage()}").ToList();
    }

    [Fact]
    public void WarnsAboutAnInvalidNameInAnInheritedInterface()
    {
        // Only the inherited method has the bad name, and the Get attribute on List is what makes
        // this a Refit interface.
        var diagnostics = Run("""public interface IOrdersApi : Remote.IBadName { [Get("/orders")] Task<string> List(); }""");

        Assert.Equal(["RF001 Warning: Refit interface 'IOrdersApi' uses 'bad-name', which is not a valid C# identifier"], diagnostics);
    }

    [Fact]
    public void CleanAndNonRefitInterfacesAreNotReported()
    {
        // ICleanApi is a Refit interface with only valid names. IPlain inherits the bad name but
        // has no HTTP method attribute, so neither interface is reported.
        var diagnostics = Run("""
            public interface ICleanApi : Remote.IClean { [Get("/orders")] Task<string> List(); }
            public interface IPlain : Remote.IBadName { Task<string> List(); }
            """);

        Assert.Empty(diagnostics);
    }

    [Fact]
    public void FindsInvalidNamesThroughTypesParametersAndNamespaces()
    {
        // Each interface reaches its invalid name a different way: a generic argument, an array
        // element type, a parameter name, or the namespace of an inherited interface.
        var diagnostics = Run("""
            public interface IArgumentApi : Remote.IBadArgument { [Post("/a")] Task Send(); }
            public interface IArrayApi : Remote.IBadArray { [Put("/b")] Task Send(); }
            public interface IParameterApi : Remote.IBadParameter { [Patch("/c")] Task Ping(); }
            public interface INamespaceApi : Remote.IBadNamespace { [Head("/d")] Task Check(); }
            """);

        // The invalid type is reported as Bad-Type, without its namespace.
        Assert.Equal(
            [
                "RF001 Warning: Refit interface 'IArgumentApi' uses 'Bad-Type', which is not a valid C# identifier",
                "RF001 Warning: Refit interface 'IArrayApi' uses 'Bad-Type', which is not a valid C# identifier",
                "RF001 Warning: Refit interface 'IParameterApi' uses 'bad-param', which is not a valid C# identifier",
                "RF001 Warning: Refit interface 'INamespaceApi' uses 'bad-ns', which is not a valid C# identifier",
            ],
            diagnostics);
    }
}
