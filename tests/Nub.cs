using NubLang.Ast;
using NubLang.Diagnostics;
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
    /// "file:line:column message" of each diagnostic, to compare positions and texts at once.
    /// </summary>
    public static List<string> Describe(IEnumerable<Diagnostic> diagnostics) =>
        diagnostics.Select(d => $"{d.Span?.FileName}:{d.Span?.Start.Line}:{d.Span?.Start.Column} {d.Message}").ToList();
}
