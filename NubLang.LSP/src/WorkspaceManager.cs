/*
 * Keeps a syntax tree and syntax diagnostics for each .nub file path, and after any load or update
 * type-checks and regenerates every file, not only the changed one. Init and UpdateFile tokenize
 * and parse, then call Generate. Generate collects modules from all trees, checks each tree
 * against them, publishes combined diagnostics, stores the compilation unit and sends the emitted
 * code as a "nub/output" notification. RemoveFile drops a path from all three maps and does not
 * call Generate.
 */
using NubLang.Ast;
using NubLang.Diagnostics;
using NubLang.Generation;
using NubLang.Syntax;
using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Server;

namespace NubLang.LSP;

public class WorkspaceManager
{
    private readonly Dictionary<string, SyntaxTree> _syntaxTrees;
    private readonly Dictionary<string, CompilationUnit> _compilationUnits;
    // Each file's tokenizer and parser diagnostics, published with its type checker's in Generate.
    private readonly Dictionary<string, List<Diagnostic>> _syntaxDiagnostics = new();
    private DiagnosticsPublisher _diagnosticsPublisher;
    private ILanguageServerFacade _server;

    public WorkspaceManager(DiagnosticsPublisher diagnosticsPublisher, ILanguageServerFacade server)
    {
        this._diagnosticsPublisher = diagnosticsPublisher;
        this._server = server;
        this._syntaxTrees = new();
        this._compilationUnits = new();
    }

    public void Init(string rootPath)
    {
        var files = Directory.GetFiles(rootPath, "*.nub", SearchOption.AllDirectories);

        foreach (var file in files)
        {
            var text = File.ReadAllText(file);
            var lexer = new Tokenizer(file, text);
            lexer.Tokenize();
            var parser = new Parser();

            var tree = parser.Parse(lexer.Tokens);
            // The tree and its diagnostics are stored under the same key, so Generate's lookup of
            // syntax diagnostics finds an entry for every tree.
            this._syntaxDiagnostics[file] = [.. lexer.Diagnostics, .. parser.Diagnostics];
            this._syntaxTrees[file] = tree;
        }

        this.Generate();
    }

    public void UpdateFile(DocumentUri path, string? text = null)
    {
        var p = path.GetFileSystemPath();
        // Without the editor's text, reads the file's contents from disk.
        text ??= File.ReadAllText(p);
        var lexer = new Tokenizer(p, text);
        lexer.Tokenize();
        var parser = new Parser();
        var tree = parser.Parse(lexer.Tokens);
        this._syntaxDiagnostics[p] = [.. lexer.Diagnostics, .. parser.Diagnostics];
        this._syntaxTrees[p] = tree;
        this.Generate();
    }

    private void Generate()
    {
        // Modules come from every tree, so each file is type-checked against declarations from the
        // whole workspace.
        var modules = Syntax.Module.Collect(this._syntaxTrees.Select(x => x.Value).ToList());

        foreach (var (path, tree) in this._syntaxTrees)
        {
            var typeChecker = new TypeChecker(tree, modules);
            var unit = typeChecker.Check();
            // Publishing the full list for each path replaces that file's earlier diagnostics.
            this._diagnosticsPublisher.Publish(path, [.. this._syntaxDiagnostics[path], .. typeChecker.Diagnostics]);
            this._compilationUnits[path] = unit;
            var generator = new Generator(unit);
            var code = generator.Emit();

            this._server.SendNotification("nub/output", new { Code = code, Path = path });
        }
    }

    public void RemoveFile(DocumentUri path)
    {
        var p = path.GetFileSystemPath();
        this._syntaxTrees.Remove(p);
        this._syntaxDiagnostics.Remove(p);
        this._compilationUnits.Remove(p);
    }

    public Dictionary<string, CompilationUnit> GetCompilationUnits() => this._compilationUnits;

    /// <summary>
    /// Returns null for a path that has not been generated or was removed.
    /// </summary>
    public CompilationUnit? GetCompilationUnit(DocumentUri path) => this._compilationUnits.GetValueOrDefault(path.GetFileSystemPath());
}
