// Stand-in for the Cybevia licence server (liberacao/check, liberacao/notify,
// liberacao/registrar-instancia), on http://127.0.0.1:<port>/ only. It always refuses: a check
// answers "not licensed" with a reason built from the request, and an instance registration is
// answered 403 Forbidden. It never grants a licence and issues no key.
// Usage: dotnet run --project stubs/CybeviaLicenceServer -- [port=9830]
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace CybeviaLicenceServer;

public static class Program
{
    public static async Task Main(string[] args)
    {
        var server = new LicenceServer();
        server.Start(args.Length > 0 ? int.Parse(args[0]) : 9830);
        Console.WriteLine($"Licence server stand-in (always refuses) on {server.BaseUrl} (Ctrl+C to stop)");
        var stop = new TaskCompletionSource();
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.TrySetResult(); };
        await stop.Task;
        server.Stop();
    }
}

public sealed class LicenceServer
{
    private readonly HttpListener _listener = new();

    public string BaseUrl { get; private set; } = "";

    public void Start(int port)
    {
        BaseUrl = $"http://127.0.0.1:{port}/";
        _listener.Prefixes.Add(BaseUrl);
        _listener.Start();
        _ = Task.Run(Loop);
    }

    public void Stop() => _listener.Stop();

    private async Task Loop()
    {
        try
        {
            while (true)
            {
                var ctx = await _listener.GetContextAsync();
                try { await Answer(ctx); }
                catch (Exception ex) { Write(ctx, HttpStatusCode.BadRequest, new JsonObject { ["error"] = ex.Message }); }
            }
        }
        catch (HttpListenerException) { }
        catch (ObjectDisposedException) { }
    }

    private static async Task Answer(HttpListenerContext ctx)
    {
        using var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8);
        var body = ctx.Request.HttpMethod == "POST" ? JsonNode.Parse(await reader.ReadToEndAsync())?.AsObject() : null;
        if (body is null)
        {
            Write(ctx, HttpStatusCode.NotFound, new JsonObject { ["error"] = "Requisição inválida." });
            return;
        }
        switch (ctx.Request.Url!.AbsolutePath)
        {
            case "/liberacao/check":
                Console.WriteLine($"check {body["CpfCnpj"]} {body["IDProduto"]} {body["MaquinaNome"]}: recusado");
                Write(ctx, HttpStatusCode.OK, new JsonObject
                {
                    ["licensed"] = false,
                    ["expireDate"] = null,
                    ["key"] = null,
                    ["error"] = $"Máquina {body["MaquinaNome"]} não licenciada: nenhuma licença ativa para o CNPJ/CPF {body["CpfCnpj"]} no produto {body["IDProduto"]}.",
                });
                break;
            case "/liberacao/notify":
                Write(ctx, HttpStatusCode.OK, new JsonObject { ["ID"] = (string?)body["ID"] });
                break;
            case "/liberacao/registrar-instancia":
                Write(ctx, HttpStatusCode.Forbidden, new JsonObject
                {
                    ["erro"] = $"Licença {body["identificacao"]} não encontrada para o CNPJ/CPF {body["cnpjCpf"]}: instância não registrada.",
                });
                break;
            default:
                Write(ctx, HttpStatusCode.NotFound, new JsonObject { ["error"] = "Endpoint desconhecido." });
                break;
        }
    }

    private static void Write(HttpListenerContext ctx, HttpStatusCode status, JsonObject json)
    {
        var bytes = Encoding.UTF8.GetBytes(json.ToJsonString(new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }));
        ctx.Response.StatusCode = (int)status;
        ctx.Response.ContentType = "application/json; charset=utf-8";
        ctx.Response.ContentLength64 = bytes.Length;
        ctx.Response.OutputStream.Write(bytes);
        ctx.Response.Close();
    }
}
