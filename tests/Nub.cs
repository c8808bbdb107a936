using NubLang.Ast;
using System.Diagnostics;
using NubLang.Diagnostics;
using NubLang.Generation;
using NubLang.Syntax;

namespace NubLang.Tests;

/// <summary>
/// Joins the compiler's stages as the language server does: Tokenizer, Parser, Module.Collect and
/// a TypeChecker for each file.
/// </summary>
internal static class Nub
{
    public static (SyntaxTree Tree, List<Diagnostic> Diagnostics) Parse(string fileName, string source)
    {
        var tokenizer = new Tokenizer(fileName, source);
        tokenizer.Tokenize();
        var parser = new Parser();
        var tree = parser.Parse(tokenizer.Tokens);
        return (tree, [.. tokenizer.Diagnostics, .. parser.Diagnostics]);
    }

    public static (List<CompilationUnit> Units, List<Diagnostic> Diagnostics) Check(params (string FileName, string Source)[] files)
    {
        var parsed = files.Select(f => Parse(f.FileName, f.Source)).ToList();
        var modules = Module.Collect(parsed.Select(p => p.Tree).ToList());
        var diagnostics = parsed.SelectMany(p => p.Diagnostics).ToList();
        var units = new List<CompilationUnit>();
        foreach (var (tree, _) in parsed)
        {
            var typeChecker = new TypeChecker(tree, modules);
            units.Add(typeChecker.Check());
            diagnostics.AddRange(typeChecker.Diagnostics);
        }

        return (units, diagnostics);
    }

    /// <summary>
    /// C functions that the test programs declare extern to print their values.
    /// </summary>
    private const string PrintHelpers = """
        #include <stdio.h>
        #include <stdint.h>
        typedef struct { uint64_t length; char* data; } string;
        void print_i64(int64_t v) { printf("%lld\n", (long long)v); }
        void print_u64(uint64_t v) { printf("%llu\n", (unsigned long long)v); }
        void print_f64(double v) { printf("%g\n", v); }
        void print_string(string s) { printf("%.*s\n", (int)s.length, s.data); }
        """;

    /// <summary>
    /// Checks the files, generates each one's C, compiles and links them with gcc and runs the
    /// program: its output and exit code.
    /// </summary>
    public static (string Output, int ExitCode) Run(params (string FileName, string Source)[] files)
    {
        var (units, diagnostics) = Check(files);
        Assert.Empty(Describe(diagnostics));
        var directory = Directory.CreateTempSubdirectory("nub").FullName;
        var sources = new List<string> { Path.Combine(directory, "print.c") };
        File.WriteAllText(sources[0], PrintHelpers);
        foreach (var (unit, file) in units.Zip(files))
        {
            sources.Add(Path.Combine(directory, file.FileName + ".c"));
            File.WriteAllText(sources[^1], new Generator(unit).Emit());
        }

        Assert.Equal(0, Execute("gcc", ["-o", Path.Combine(directory, "program"), .. sources]).ExitCode);
        return Execute(Path.Combine(directory, "program"), []);
    }

    private static (string Output, int ExitCode) Execute(string program, List<string> arguments)
    {
        using var process = Process.Start(new ProcessStartInfo(program, arguments) { RedirectStandardOutput = true })!;
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return (output, process.ExitCode);
    }

    /// <summary>
    /// "file:line:column message" of each diagnostic, to compare positions and texts at once.
    /// </summary>
    public static List<string> Describe(IEnumerable<Diagnostic> diagnostics) =>
        diagnostics.Select(d => $"{d.Span?.FileName}:{d.Span?.Start.Line}:{d.Span?.Start.Column} {d.Message}").ToList();
}
