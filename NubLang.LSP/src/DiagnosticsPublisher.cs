using OmniSharp.Extensions.LanguageServer.Protocol;
using OmniSharp.Extensions.LanguageServer.Protocol.Document;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using OmniSharp.Extensions.LanguageServer.Protocol.Server;
using Diagnostic = NubLang.Diagnostics.Diagnostic;
using DiagnosticSeverity = NubLang.Diagnostics.DiagnosticSeverity;
using LspDiagnostic = OmniSharp.Extensions.LanguageServer.Protocol.Models.Diagnostic;
using LspSeverity = OmniSharp.Extensions.LanguageServer.Protocol.Models.DiagnosticSeverity;
using Range = OmniSharp.Extensions.LanguageServer.Protocol.Models.Range;

namespace NubLang.LSP;

/// <summary>
/// Sends a file's whole diagnostic set; each publish replaces the file's earlier set in the editor.
/// </summary>
public class DiagnosticsPublisher(ILanguageServerFacade server)
{
    public void Publish(DocumentUri uri, List<Diagnostic> diagnostics)
    {
        server.TextDocument.PublishDiagnostics(new PublishDiagnosticsParams
        {
            Uri = uri,
            Diagnostics = new Container<LspDiagnostic>(diagnostics.Select(ToLsp)),
        });
    }

    /// <summary>
    /// The project's lines and columns start at 1 and LSP's at 0; a diagnostic without a span is
    /// placed at 0:0.
    /// </summary>
    private static LspDiagnostic ToLsp(Diagnostic diagnostic) => new()
    {
        Range = diagnostic.Span is { } span
            ? new Range(span.Start.Line - 1, span.Start.Column - 1, span.End.Line - 1, span.End.Column - 1)
            : new Range(0, 0, 0, 0),
        Severity = diagnostic.Severity switch
        {
            DiagnosticSeverity.Error => LspSeverity.Error,
            DiagnosticSeverity.Warning => LspSeverity.Warning,
            _ => LspSeverity.Information,
        },
        Message = diagnostic.Help is null ? diagnostic.Message : diagnostic.Message + "\n" + diagnostic.Help,
        Source = "nub",
    };
}
