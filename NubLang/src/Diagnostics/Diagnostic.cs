/*
 * Holds one immutable diagnostic and builds it fluently: Error or Warning starts a builder, At and
 * WithHelp fill in the optional span and help text, and Build copies them into a Diagnostic.
 */
using NubLang.Syntax;

namespace NubLang.Diagnostics;

public sealed class Diagnostic(DiagnosticSeverity severity, string message, string? help, SourceSpan? span)
{
    public DiagnosticSeverity Severity { get; } = severity;
    public string Message { get; } = message;
    public string? Help { get; } = help;
    public SourceSpan? Span { get; } = span;

    public static DiagnosticBuilder Error(string message) => new(DiagnosticSeverity.Error, message);
    public static DiagnosticBuilder Warning(string message) => new(DiagnosticSeverity.Warning, message);
}

public sealed class DiagnosticBuilder(DiagnosticSeverity severity, string message)
{
    private string? _help;
    private SourceSpan? _span;

    public DiagnosticBuilder At(string fileName, int line, int column)
    {
        // Start and end are the same location, so this span marks a point and covers no
        // characters.
        _span = new SourceSpan(fileName, new(line, column), new(line, column));
        return this;
    }

    /// <summary>
    /// Spans the node's first token to its last; a null node or one without tokens leaves no span.
    /// </summary>
    public DiagnosticBuilder At(SyntaxNode? node)
    {
        if (node is not null && node.Tokens.Count > 0)
        {
            _span = new SourceSpan(node.Tokens[0].Span.FileName, node.Tokens[0].Span.Start, node.Tokens[^1].Span.End);
        }

        return this;
    }

    public DiagnosticBuilder WithHelp(string help)
    {
        _help = help;
        return this;
    }

    /// <summary>
    /// Each call makes a new Diagnostic from the builder's current state; a later At that sets a
    /// span replaces the earlier one instead of widening it.
    /// </summary>
    public Diagnostic Build() => new(severity, message, _help, _span);
}
