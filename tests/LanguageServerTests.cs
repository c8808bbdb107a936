using System.Diagnostics;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace NubLang.Tests;

/// <summary>
/// Starts the built server as its own process and speaks LSP to it over stdin and stdout, as an
/// editor does.
/// </summary>
public class LanguageServerTests
{
    [Fact]
    public async Task Server_PublishesOneFinalSetAndTheCOfEachFile_AndUpdatesAFileOnChangeAndSave()
    {
        var workspace = Directory.CreateTempSubdirectory("nub").FullName;
        var files = new Dictionary<string, string>
        {
            ["lib.nub"] = "module \"lib\"\nexport func twice(x: i64): i64 { return x * 2 }",
            ["main.nub"] = "module \"main\"\nimport \"lib\"\nfunc main(): i64 { return lib::twice(21) }",
            ["syntax.nub"] = "module \"syntax\"\nfunc f( { }\nfunc g() { let x: i32 = true }",
            ["types.nub"] = "module \"types\"\nfunc h(): i32 { return nope }",
        };
        foreach (var (name, source) in files)
        {
            File.WriteAllText(Path.Combine(workspace, name), source);
        }

        var startInfo = new ProcessStartInfo("dotnet", [Path.Combine(AppContext.BaseDirectory, "NubLang.LSP.dll")])
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        };
        using var server = Process.Start(startInfo)!;
        try
        {
            await Send(server, new { jsonrpc = "2.0", id = 1, method = "initialize", @params = new { processId = (int?)null, rootUri = new Uri(workspace).AbsoluteUri, capabilities = new { } } });
            await Send(server, new { jsonrpc = "2.0", method = "initialized", @params = new { } });

            var (diagnostics, outputs) = await ReceiveUntilOutputs(server, 4);
            Assert.Empty(diagnostics["lib.nub"]);
            Assert.Empty(diagnostics["main.nub"]);
            Assert.Equal(["1:8 Expected a parameter name", "2:24 Cannot assign bool to variable of type i32"], diagnostics["syntax.nub"]);
            Assert.Equal(["1:23 There is no identifier named nope"], diagnostics["types.nub"]);
            Assert.Contains("int64_t lib_twice(int64_t x);", outputs["main.nub"]);
            Assert.Contains("void syntax_g(void)", outputs["syntax.nub"]);

            File.WriteAllText(Path.Combine(workspace, "syntax.nub"), "module \"syntax\"\nfunc f() { }");
            var uri = new Uri(Path.Combine(workspace, "syntax.nub")).AbsoluteUri;
            await Send(server, new { jsonrpc = "2.0", method = "textDocument/didSave", @params = new { textDocument = new { uri } } });

            (diagnostics, outputs) = await ReceiveUntilOutputs(server, 4);
            Assert.Empty(diagnostics["syntax.nub"]);
            Assert.Contains("void syntax_f(void)", outputs["syntax.nub"]);
            Assert.DoesNotContain("syntax_g", outputs["syntax.nub"]);

            var typesUri = new Uri(Path.Combine(workspace, "types.nub")).AbsoluteUri;
            await Send(server, new { jsonrpc = "2.0", method = "textDocument/didChange", @params = new { textDocument = new { uri = typesUri, version = 2 }, contentChanges = new[] { new { text = "module \"types\"\nfunc h(): i32 { return 1 }" } } } });

            (diagnostics, _) = await ReceiveUntilOutputs(server, 4);
            Assert.Empty(diagnostics["types.nub"]);
        }
        finally
        {
            server.Kill();
        }
    }

    private static async Task Send(Process server, object message)
    {
        var body = JsonSerializer.SerializeToUtf8Bytes(message);
        var stream = server.StandardInput.BaseStream;
        await stream.WriteAsync(Encoding.ASCII.GetBytes($"Content-Length: {body.Length}\r\n\r\n"));
        await stream.WriteAsync(body);
        await stream.FlushAsync();
    }

    /// <summary>
    /// Reads messages until <paramref name="count"/> nub/output notifications have come: each
    /// file's last diagnostics as "line:character message", and its C, by file name.
    /// </summary>
    private static async Task<(Dictionary<string, List<string>>, Dictionary<string, string>)> ReceiveUntilOutputs(Process server, int count)
    {
        var diagnostics = new Dictionary<string, List<string>>();
        var outputs = new Dictionary<string, string>();
        while (outputs.Count < count)
        {
            var message = await Receive(server.StandardOutput.BaseStream).WaitAsync(TimeSpan.FromSeconds(60));
            var parameters = message["params"];
            switch ((string?)message["method"])
            {
                case "textDocument/publishDiagnostics":
                    diagnostics[Path.GetFileName(new Uri((string)parameters!["uri"]!).LocalPath)] = parameters!["diagnostics"]!.AsArray()
                        .Select(d => $"{d!["range"]!["start"]!["line"]}:{d["range"]!["start"]!["character"]} {d["message"]}")
                        .ToList();
                    break;
                case "nub/output":
                    outputs[Path.GetFileName((string)parameters!["path"]!)] = (string)parameters["code"]!;
                    break;
            }
        }

        return (diagnostics, outputs);
    }

    private static async Task<JsonNode> Receive(Stream stream)
    {
        var length = 0;
        for (var line = await ReadLine(stream); line.Length > 0; line = await ReadLine(stream))
        {
            if (line.StartsWith("Content-Length:"))
            {
                length = int.Parse(line["Content-Length:".Length..]);
            }
        }

        var body = new byte[length];
        await stream.ReadExactlyAsync(body);
        return JsonNode.Parse(body)!;
    }

    private static async Task<string> ReadLine(Stream stream)
    {
        var line = new StringBuilder();
        var buffer = new byte[1];
        while (await stream.ReadAsync(buffer) == 1 && buffer[0] != '\n')
        {
            line.Append((char)buffer[0]);
        }

        return line.ToString().TrimEnd('\r');
    }
}
