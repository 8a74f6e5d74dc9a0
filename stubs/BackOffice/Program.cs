// Stand-in for the shop's back-office web API that the point of sale (025_IxdeMex) talks to.
// Listens on http://127.0.0.1:<port>/ and answers by the "metodo" of the query string, whatever
// the path (api_exemplo.php or api_galletec.php). It keeps the shop in a JSON data file: the
// users, menus and products it serves (GetDadosPDVOff), and the orders and tills posted to it
// (SendDadosPDVOffPedidos/SendDadosPDVOffCaixa), whose ids it lists back
// (GetDadosPDVOffPedidos/GetDadosPDVOffCaixa). A request whose api_key differs from the file's
// "api_key" is refused with 401.
// Usage: dotnet BackOffice.dll <port> [data file]   (default data file: backoffice.json)
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

var porta = args.Length > 0 ? int.Parse(args[0]) : 5080;
var arquivo = Path.GetFullPath(args.Length > 1 ? args[1] : "backoffice.json");
var loja = File.Exists(arquivo) ? JsonNode.Parse(File.ReadAllText(arquivo))!.AsObject() : LojaInicial();
Salva();

using var servidor = new HttpListener();
servidor.Prefixes.Add($"http://127.0.0.1:{porta}/");
servidor.Start();
Console.WriteLine($"Back office em http://127.0.0.1:{porta}/ ({arquivo})");

while (true)
{
    var ctx = await servidor.GetContextAsync();
    try
    {
        var (status, corpo) = Atende(ctx.Request);
        var bytes = Encoding.UTF8.GetBytes(corpo);
        ctx.Response.StatusCode = status;
        ctx.Response.ContentType = "application/json; charset=utf-8";
        await ctx.Response.OutputStream.WriteAsync(bytes);
    }
    catch (Exception ex)
    {
        ctx.Response.StatusCode = 500;
        await ctx.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(new { erro = ex.Message })));
    }
    ctx.Response.Close();
}

(int, string) Atende(HttpListenerRequest req)
{
    if (req.QueryString["api_key"] != (string?)loja["api_key"])
        return (401, "{\"erro\":\"Chave invalida\"}");
    string corpo;
    using (var leitor = new StreamReader(req.InputStream, Encoding.UTF8))
        corpo = leitor.ReadToEnd();
    lock (loja)
    {
        switch (req.QueryString["metodo"])
        {
            case "GetDadosPDVOff":
                return (200, new JsonObject
                {
                    ["nome_loja"] = loja["nome_loja"]?.DeepClone(),
                    ["thema_b64"] = loja["thema_b64"]?.DeepClone(),
                    ["tipo_loja"] = loja["tipo_loja"]?.DeepClone(),
                    ["Produto"] = loja["Produto"]?.DeepClone(),
                    ["Usuario"] = loja["Usuario"]?.DeepClone(),
                    ["Categoria"] = loja["Categoria"]?.DeepClone(),
                }.ToJsonString());
            case "SendDadosPDVOffPedidos":
                Guarda("Pedidos", JsonNode.Parse(corpo)!);
                return (200, "{\"ok\":true}");
            case "SendDadosPDVOffCaixa":
                foreach (var caixa in JsonNode.Parse(corpo)!.AsArray())
                    Guarda("Caixas", caixa!);
                return (200, "{\"ok\":true}");
            case "GetDadosPDVOffPedidos":
                return (200, new JsonObject { ["Pedidos"] = Ids("Pedidos", "IDPedido") }.ToJsonString());
            case "GetDadosPDVOffCaixa":
                return (200, new JsonObject { ["Caixas"] = Ids("Caixas", "IDCaixa") }.ToJsonString());
            default:
                return (404, "{\"erro\":\"metodo desconhecido\"}");
        }
    }
}

// Keeps one record per ID: a record sent again replaces the earlier one.
void Guarda(string lista, JsonNode registro)
{
    var itens = loja[lista] as JsonArray ?? new JsonArray();
    loja[lista] = itens;
    var id = (int?)registro["ID"];
    var antigo = itens.FirstOrDefault(x => (int?)x?["ID"] == id);
    if (antigo != null) itens.Remove(antigo);
    itens.Add(registro.DeepClone());
    Salva();
}

JsonArray Ids(string lista, string nome) =>
    new((loja[lista] as JsonArray ?? new JsonArray()).Select(x => (JsonNode)new JsonObject { [nome] = (int?)x?["ID"] }).ToArray());

void Salva() => File.WriteAllText(arquivo, loja.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));

static JsonObject LojaInicial() => JsonNode.Parse("""
{
  "api_key": "chave-loja-1",
  "nome_loja": "Lanchonete Exemplo",
  "thema_b64": "",
  "tipo_loja": "Alimentacao",
  "Usuario": [ { "id": 7, "nome": "Caixa 1", "login": "caixa", "senha": "1234" } ],
  "Categoria": [ { "id": 10, "nome": "Bebidas", "imagem": "" }, { "id": 20, "nome": "Lanches", "imagem": "" } ],
  "Produto": [
    { "id": 101, "nome": "Suco", "preco": 6.5, "id_categoria": 10, "ncm": "20098990", "aliquota": "18", "barcode": "", "estoque": 20, "imagem_b64": "" },
    { "id": 102, "nome": "Agua", "preco": 3.0, "id_categoria": 10, "ncm": "22011000", "aliquota": "18", "barcode": "", "estoque": 30, "imagem_b64": "" },
    { "id": 201, "nome": "X-Burguer", "preco": 18.0, "id_categoria": 20, "ncm": "16025000", "aliquota": "18", "barcode": "", "estoque": 10, "imagem_b64": "" }
  ],
  "Pedidos": [],
  "Caixas": []
}
""")!.AsObject();
