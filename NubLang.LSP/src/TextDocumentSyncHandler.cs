using OmniSharp.Extensions.LanguageServer.Protocol.Client.Capabilities;
using OmniSharp.Extensions.LanguageServer.Protocol.Document;
using OmniSharp.Extensions.LanguageServer.Protocol.Models;
using MediatR;

namespace NubLang.LSP;

using static OmniSharp.Extensions.LanguageServer.Protocol.Server.Capabilities.TextDocumentSyncKind;

/// <summary>
/// Each open, change, save and close event updates the file and regenerates the whole workspace.
/// Open and change pass on the editor's text, which may not be saved; save and close re-read the
/// file from disk.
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
        this._workspaceManager.UpdateFile(request.TextDocument.Uri.GetFileSystemPath(), request.TextDocument.Text);
        return Unit.Task;
    }

    public override Task<Unit> Handle(DidChangeTextDocumentParams request, CancellationToken cancellationToken)
    {
        // The sync kind is full, so the last change holds the whole text.
        this._workspaceManager.UpdateFile(request.TextDocument.Uri.GetFileSystemPath(), request.ContentChanges.Last().Text);
        return Unit.Task;
    }

    public override Task<Unit> Handle(DidSaveTextDocumentParams request, CancellationToken cancellationToken)
    {
        this._workspaceManager.UpdateFile(request.TextDocument.Uri.GetFileSystemPath());
        return Unit.Task;
    }

    public override Task<Unit> Handle(DidCloseTextDocumentParams request, CancellationToken cancellationToken)
    {
        // A file deleted on disk leaves the workspace.
        var path = request.TextDocument.Uri.GetFileSystemPath();
        if (!File.Exists(path))
        {
            this._workspaceManager.RemoveFile(path);
            return Unit.Task;
        }

        this._workspaceManager.UpdateFile(path);
        return Unit.Task;
    }

    /// <summary>
    /// Default options carry no sync kind or document selector of their own.
    /// </summary>
    protected override TextDocumentSyncRegistrationOptions CreateRegistrationOptions(TextSynchronizationCapability capability, ClientCapabilities clientCapabilities) => new TextDocumentSyncRegistrationOptions();
}
