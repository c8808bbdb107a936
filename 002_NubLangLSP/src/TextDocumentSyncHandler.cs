using OmniSharp.Extensions.LanguageServer.Protocol.Client.Capabilities;
using OmniSharp.Extensions.LanguageServer.Protocol.Document;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using MediatR;

namespace NubLang.LSP;

using static OmniSharp.Extensions.LanguageServer.Protocol.Server.Capabilities.TextDocumentSyncKind;

/// <summary>
/// Each open, change, save and close event goes through the same full re-read and regeneration of
/// the workspace, so all four handlers behave identically.
/// </summary>
internal class TextDocumentSyncHandler(WorkspaceManager workspaceManager)
    : TextDocumentSyncHandlerBase
{
    private WorkspaceManager _workspaceManager = workspaceManager;

    public override TextDocumentAttributes GetTextDocumentAttributes(OmniSharp.Extensions.LanguageServer.Protocol.DocumentUri uri)
    {
        // Registers every document under the "nub" language id, whatever its uri.
        return new TextDocumentAttributes(uri, "nub");
    }

    public override Task<Unit> Handle(DidOpenTextDocumentParams request, CancellationToken cancellationToken)
    {
        // Only the path is passed on; the workspace reads the file's contents from disk rather
        // than from the request.
        this._workspaceManager.UpdateFile(request.TextDocument.Uri.GetFileSystemPath());
        return Unit.Task;
    }

    public override Task<Unit> Handle(DidChangeTextDocumentParams request, CancellationToken cancellationToken)
    {
        this._workspaceManager.UpdateFile(request.TextDocument.Uri.GetFileSystemPath());
        return Unit.Task;
    }

    public override Task<Unit> Handle(DidSaveTextDocumentParams request, CancellationToken cancellationToken)
    {
        this._workspaceManager.UpdateFile(request.TextDocument.Uri.GetFileSystemPath());
        return Unit.Task;
    }

    public override Task<Unit> Handle(DidCloseTextDocumentParams request, CancellationToken cancellationToken)
    {
        this._workspaceManager.UpdateFile(request.TextDocument.Uri.GetFileSystemPath());
        return Unit.Task;
    }

    /// <summary>
    /// Default options carry no sync kind or document selector of their own.
    /// </summary>
    protected override TextDocumentSyncRegistrationOptions CreateRegistrationOptions(TextSynchronizationCapability capability, ClientCapabilities clientCapabilities) => new TextDocumentSyncRegistrationOptions();
}
