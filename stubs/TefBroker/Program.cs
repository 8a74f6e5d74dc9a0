// Stand-in for the local TEF payment broker that drives a PIN pad (the real one cannot be had).
// It speaks the JSON-lines protocol that Cybevia.Framework.TCP / .TEF implement, on 127.0.0.1 only:
// System.Register, TEF.Initialize and the TEF operations, with replies built from each request.
// No card network and no PIN pad: a payment asks the client a menu question (the card type) and is
// declined, unless a test's own call has set Aprovar; an administrative operation asks a field question (supervisor password, 4 to 8
// characters); what the customer "types" on the PIN pad is the second argument (default 1234).
// Usage: dotnet run --project stubs/TefBroker -- [port=9820] [pinpad keys=1234]
using System.Collections.Concurrent;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace TefBroker;

public static class Program
{
    public static async Task Main(string[] args)
    {
        var port = args.Length > 0 ? int.Parse(args[0]) : 9820;
        var server = new TefBrokerServer(args.Length > 1 ? args[1] : "1234");
        server.Start(port);
        Console.WriteLine($"TEF broker stand-in listening on 127.0.0.1:{server.Port} (Ctrl+C to stop)");
        var stop = new TaskCompletionSource();
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.TrySetResult(); };
        await stop.Task;
        server.Stop();
    }
}

public sealed class TefBrokerServer
{
    private readonly string _teclas;
    private TcpListener? _listener;
    private int _nsu;
    // Approved payments by NSU, so that a cancellation can be checked against them.
    private readonly ConcurrentDictionary<string, JsonObject> _transacoes = new();

    public TefBrokerServer(string teclasPinPad) => _teclas = teclasPinPad;

    /// <summary>Payments are declined unless a test sets this.</summary>
    public bool Aprovar { get; set; }

    public int Port => ((IPEndPoint)_listener!.LocalEndpoint).Port;

    /// <summary>Starts listening on 127.0.0.1; port 0 picks a free one (see Port).</summary>
    public void Start(int port)
    {
        _listener = new TcpListener(IPAddress.Loopback, port);
        _listener.Start();
        _ = Task.Run(AcceptLoop);
    }

    public void Stop() => _listener?.Stop();

    private async Task AcceptLoop()
    {
        try
        {
            while (true)
            {
                var tcp = await _listener!.AcceptTcpClientAsync();
                _ = Task.Run(() => new Session(this, tcp).Run());
            }
        }
        catch (ObjectDisposedException) { }
        catch (SocketException) { }
    }

    private sealed class Session(TefBrokerServer server, TcpClient tcp)
    {
        private readonly StreamWriter _writer = new(tcp.GetStream(), new UTF8Encoding(false)) { AutoFlush = true };
        private readonly SemaphoreSlim _writeLock = new(1, 1);
        private readonly ConcurrentDictionary<string, TaskCompletionSource<JsonObject>> _perguntas = new();
        private bool _inicializado;

        public async Task Run()
        {
            using var conexao = tcp;
            using var reader = new StreamReader(tcp.GetStream(), Encoding.UTF8);
            try
            {
                string? line;
                while ((line = await reader.ReadLineAsync()) != null)
                {
                    var msg = JsonNode.Parse(line)!.AsObject();
                    var component = (string?)msg["Component"];
                    var function = (string?)msg["Function"];
                    var payload = msg["Payload"] as JsonObject ?? new JsonObject();

                    if (component == "System" && function == "Register")
                        Console.WriteLine($"cliente registrado: {payload["ClientId"]}");
                    else if (component == "System" && function == "Response")
                    {
                        // The answer to a pushed question carries the question's RequestId.
                        if (_perguntas.TryRemove((string?)payload["RequestId"] ?? "", out var pergunta))
                            pergunta.TrySetResult(payload);
                    }
                    else if (component == "TEF")
                        // Operations run apart from the read loop, which must go on reading the
                        // answers to the questions they push.
                        _ = Task.Run(() => Handle((string)msg["RequestId"]!, function ?? "", payload));
                    else
                        await Error((string?)msg["RequestId"] ?? "", component ?? "", "Componente desconhecido: " + component);
                }
            }
            catch (IOException) { }
        }

        private async Task Handle(string requestId, string function, JsonObject p)
        {
            try
            {
                if (function == "Initialize")
                {
                    var modelo = (int?)p["Modelo"] ?? 0;
                    if (modelo != 1 && modelo != 2)
                    {
                        await Error(requestId, "TEF", $"Modelo de TEF não suportado: {modelo}.");
                        return;
                    }
                    _inicializado = true;
                    await Reply(requestId, function, true);
                    return;
                }
                if (!_inicializado)
                {
                    await Error(requestId, "TEF", "TEF não inicializado.");
                    return;
                }
                switch (function)
                {
                    case "EfetuarPagamento": await Pagamento(requestId, p); break;
                    case "CancelarPagamento": await Cancelamento(requestId, p); break;
                    case "EfetuarAdministrativa": await Administrativa(requestId, p); break;
                    case "ObterDadoPinPad":
                        {
                            var max = (int?)p["maxLength"] ?? 0;
                            // The PIN pad data are the configured keys, cut to maxLength when that
                            // is positive. With keys 1234 and maxLength 2 the reply is 12. With
                            // minLength 5 it is null.
                            var dado = max > 0 && server._teclas.Length > max ? server._teclas[..max] : server._teclas;
                            await Reply(requestId, function, dado.Length < ((int?)p["minLength"] ?? 0) ? null : dado);
                            break;
                        }
                    case "ExibirMensagemPinPad":
                        Console.WriteLine($"PIN pad: {p["msgPinPad"]}");
                        await Reply(requestId, function, true);
                        break;
                    case "MenuPinPad":
                        {
                            // The customer presses the first key: "1" picks the first option.
                            var opcoes = p["opcoes"]?.AsArray().Count ?? 0;
                            // The choice comes from the first configured key, not from a customer.
                            // With keys 1234 the reply is 0, the first option. A leading 0, a
                            // non-digit, or a digit past the number of options (3 with two
                            // options) gives -1.
                            var item = server._teclas.Length > 0 && char.IsDigit(server._teclas[0]) ? server._teclas[0] - '1' : -1;
                            await Reply(requestId, function, item >= 0 && item < opcoes ? item : -1);
                            break;
                        }
                    default:
                        await Error(requestId, "TEF", "Função desconhecida: " + function);
                        break;
                }
            }
            catch (Exception ex)
            {
                await Error(requestId, "TEF", ex.Message);
            }
        }

        private async Task Pagamento(string requestId, JsonObject p)
        {
            var valor = (decimal?)p["valorPagto"] ?? 0m;
            if (valor <= 0)
            {
                await Error(requestId, "TEF", "Valor do pagamento inválido.");
                return;
            }
            var parcelas = (int?)p["parcelas"] ?? 0;
            var identificador = (string?)p["identificadorTransacao"];

            await Push("QuandoExibirMensagem", new JsonObject { ["Mensagem"] = "INSIRA OU PASSE O CARTAO", ["Terminal"] = 0, ["MilissegundosExibicao"] = 0 });
            string[] opcoes = ["CREDITO", "DEBITO"];
            var menu = await Ask("QuandoPerguntarMenu", new JsonObject { ["Titulo"] = "SELECIONE O TIPO DE CARTAO", ["Opcoes"] = new JsonArray("CREDITO", "DEBITO") });
            var item = (int?)menu["MenuRetorno"] ?? -1;

            // Only an approved payment gets an NSU and goes into the store, so a declined or
            // cancelled payment can never be cancelled later.
            JsonObject resp;
            if (item < 0 || item >= opcoes.Length || !server.Aprovar)
                resp = new JsonObject { ["Sucesso"] = false, ["TextoEspecialOperador"] = item < 0 || item >= opcoes.Length ? "OPERACAO CANCELADA" : "TRANSACAO NEGADA", ["Finalizacao"] = identificador, ["ValorOriginal"] = valor };
            else
            {
                // Numbers are made up here: the NSU counts up per server from 000001, six digits,
                // and the authorisation code is A followed by it, e.g. A000001.
                var nsu = Interlocked.Increment(ref server._nsu).ToString("D6");
                var agora = DateTime.Now;
                var modalidade = opcoes[item] + (parcelas > 1 ? $" PARCELADO {parcelas}X" : " A VISTA");
                resp = new JsonObject
                {
                    ["Sucesso"] = true,
                    ["NSU"] = nsu,
                    ["CodigoAutorizacaoTransacao"] = "A" + nsu,
                    ["ValorTotal"] = valor,
                    ["ValorOriginal"] = valor,
                    ["Rede"] = "STAND-IN",
                    ["NomeAdministradora"] = "STAND-IN",
                    ["ModalidadePagto"] = opcoes[item],
                    ["ModalidadePagtoDescrita"] = modalidade,
                    ["TextoEspecialOperador"] = "TRANSACAO APROVADA",
                    ["ImagemComprovante2aVia"] = $"COMPROVANTE {modalidade}\nNSU {nsu}\nVALOR {valor.ToString("N2", CultureInfo.GetCultureInfo("pt-BR"))}",
                    ["Confirmar"] = true,
                    ["QtdParcelas"] = parcelas > 0 ? parcelas : null,
                    ["StatusTransacao"] = "APROVADA",
                    ["Finalizacao"] = identificador,
                    ["DataHoraTransacaoLocal"] = agora,
                };
                server._transacoes[nsu] = resp;
            }
            await Push("QuandoFinalizarTransacao", new JsonObject { ["RespostaTEF"] = resp.DeepClone(), ["Status"] = (string?)resp["StatusTransacao"] ?? "CANCELADA" });
            await Reply(requestId, "EfetuarPagamento", resp);
        }

        private async Task Cancelamento(string requestId, JsonObject p)
        {
            // Cancelled only when the NSU is an approved payment of this broker and the
            // authorisation code and value match it; a payment is cancelled once.
            var ok = server._transacoes.TryGetValue((string?)p["NSU"] ?? "", out var t)
                && (string?)t["CodigoAutorizacaoTransacao"] == (string?)p["codigoAutorizacaoTransacao"]
                && (decimal?)t["ValorTotal"] == (decimal?)p["valorPagto"]
                && server._transacoes.TryRemove((string)t["NSU"]!, out _);
            await Push("QuandoExibirMensagem", new JsonObject { ["Mensagem"] = ok ? "CANCELAMENTO APROVADO" : "TRANSACAO NAO ENCONTRADA", ["Terminal"] = 1, ["MilissegundosExibicao"] = 0 });
            await Reply(requestId, "CancelarPagamento", ok);
        }

        private async Task Administrativa(string requestId, JsonObject p)
        {
            var operacao = (int?)p["operacao"] ?? 0;
            var campo = await Ask("QuandoPerguntarCampo", new JsonObject
            {
                ["DefinicaoCampo"] = new JsonObject
                {
                    ["TituloPergunta"] = "SENHA DO SUPERVISOR",
                    ["TipoEntrada"] = 2,
                    ["TamanhoMinimo"] = 4,
                    ["TamanhoMaximo"] = 8,
                    ["OcultarDadosDigitados"] = true,
                },
            });
            var senha = (string?)campo["Resposta"] ?? "";
            string texto;
            bool sucesso = false;
            // Any answer of 4 to 8 characters passes as the supervisor password; its content is
            // never checked.
            if ((bool?)campo["Cancelado"] == true) texto = "OPERACAO CANCELADA";
            else if (senha.Length < 4 || senha.Length > 8) texto = "SENHA INVALIDA";
            else { sucesso = true; texto = $"OPERACAO ADMINISTRATIVA {operacao} CONCLUIDA"; }

            await Push("QuandoFinalizarOperacao", new JsonObject
            {
                ["RespostaTEF"] = new JsonObject { ["Sucesso"] = sucesso, ["TextoEspecialOperador"] = texto, ["Finalizacao"] = (string?)p["identificadorTransacao"] },
            });
            await Reply(requestId, "EfetuarAdministrativa", sucesso);
        }

        /// <summary>Pushes a question and waits for the client's System.Response to it.</summary>
        private async Task<JsonObject> Ask(string function, JsonObject payload)
        {
            var id = Guid.NewGuid().ToString();
            var tcs = new TaskCompletionSource<JsonObject>(TaskCreationOptions.RunContinuationsAsynchronously);
            _perguntas[id] = tcs;
            await Send(id, "TEF", function, payload);
            return await tcs.Task.WaitAsync(TimeSpan.FromSeconds(60));
        }

        private Task Push(string function, JsonObject payload) => Send(Guid.NewGuid().ToString(), "TEF", function, payload);

        private Task Reply(string requestId, string function, JsonNode? value)
            => Send(requestId, "TEF", function, new JsonObject { ["Value"] = value });

        private Task Error(string requestId, string component, string message)
            => Send(requestId, component, "Error", new JsonObject { ["Code"] = "ERRO", ["Message"] = message });

        private async Task Send(string requestId, string component, string function, JsonObject payload)
        {
            var line = new JsonObject { ["RequestId"] = requestId, ["Component"] = component, ["Function"] = function, ["Payload"] = payload }
                .ToJsonString();
            await _writeLock.WaitAsync();
            try { await _writer.WriteLineAsync(line); }
            finally { _writeLock.Release(); }
        }
    }
}
