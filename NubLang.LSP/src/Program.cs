/*
 * Runs the language server with two singleton services and one document handler, and keeps the
 * process alive until the client ends the session.
 */
using Microsoft.Extensions.DependencyInjection;
using NubLang.LSP;
using OmniSharp.Extensions.LanguageServer.Server;

// Speaks LSP over stdin and stdout; nothing else may write to stdout.
var server = await LanguageServer.From(options => options
    .WithInput(Console.OpenStandardInput())
    .WithOutput(Console.OpenStandardOutput())
    .WithServices(services => services
        .AddSingleton<DiagnosticsPublisher>()
        .AddSingleton<WorkspaceManager>())
    .WithHandler<TextDocumentSyncHandler>()
    .OnStarted((languageServer, _) =>
    {
        // Prefers the root URI as a file system path, falls back to the root path, and skips
        // workspace setup when the client sends neither.
        var root = languageServer.ClientSettings.RootUri?.GetFileSystemPath() ?? languageServer.ClientSettings.RootPath;
        if (root is not null)
        {
            languageServer.GetRequiredService<WorkspaceManager>().Init(root);
        }

        return Task.CompletedTask;
    }));

await server.WaitForExit;
