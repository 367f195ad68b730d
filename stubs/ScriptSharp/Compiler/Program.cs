// Stand-in for the Script# compiler: compiles the Script# C# of src/ against the declarations in Lib/
// (one Roslyn compilation with no metadata references) and writes one JavaScript file of ES2020 classes.
// Usage: ScriptSharp <libDir> <srcDir> <outFile>
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

namespace ScriptSharp;

public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length != 3)
        {
            Console.Error.WriteLine("usage: ScriptSharp <libDir> <srcDir> <outFile>");
            return 2;
        }
        string libDir = Path.GetFullPath(args[0]), srcDir = Path.GetFullPath(args[1]), outFile = Path.GetFullPath(args[2]);
        // Parsing uses the newest C# version Roslyn knows, while the Script# compiler parses with
        // its own front end and not with Roslyn.
        var parse = new CSharpParseOptions(LanguageVersion.Latest);
        var libTrees = Files(libDir).Select(f => CSharpSyntaxTree.ParseText(File.ReadAllText(f), parse, f)).ToList();
        var srcTrees = Files(srcDir).Select(f => CSharpSyntaxTree.ParseText(File.ReadAllText(f), parse, f)).ToList();
        var compilation = CSharpCompilation.Create("TelteTix", libTrees.Concat(srcTrees), null,
            new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary, nullableContextOptions: NullableContextOptions.Disable));

        var errors = compilation.GetDiagnostics().Where(d => d.Severity == DiagnosticSeverity.Error).ToList();
        foreach (var d in errors) Console.Error.WriteLine(Format(d.Location, d.Id + ": " + d.GetMessage()));
        if (errors.Count > 0)
        {
            Console.Error.WriteLine($"{errors.Count} error(s)");
            return 1;
        }

        var emitter = new Emitter(compilation, libTrees.Select(t => t.FilePath).ToHashSet(), srcDir);
        string js = emitter.Emit(srcTrees);
        foreach (var e in emitter.Errors) Console.Error.WriteLine(e);
        if (emitter.Errors.Count > 0)
        {
            Console.Error.WriteLine($"{emitter.Errors.Count} error(s)");
            return 1;
        }
        Directory.CreateDirectory(Path.GetDirectoryName(outFile)!);
        File.WriteAllText(outFile, js);
        Console.WriteLine($"wrote {outFile} from {srcTrees.Count} files");
        return 0;
    }

    static IEnumerable<string> Files(string dir) =>
        Directory.GetFiles(dir, "*.cs", SearchOption.AllDirectories).Where(f => !f.Contains("/obj/") && !f.Contains("/bin/")).OrderBy(f => f, StringComparer.Ordinal);

    public static string Format(Location loc, string message)
    {
        var span = loc.GetLineSpan();
        return $"{span.Path}:{span.StartLinePosition.Line + 1}:{span.StartLinePosition.Character + 1}: error {message}";
    }
}
