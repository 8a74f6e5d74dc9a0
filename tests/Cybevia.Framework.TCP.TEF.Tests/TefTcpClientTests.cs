using Cybevia.Framework.TCP.TEF;
using Cybevia.Framework.TCP.TEF.Enums;
using TefBroker;
using Xunit;

namespace Cybevia.Framework.TCP.TEF.Tests;

/// <summary>Starts the TEF broker stand-in on a free loopback port; the PIN pad "types" 12345678909,
/// and the tests let it approve payments.</summary>
public sealed class BrokerFixture : IDisposable
{
    public TefBrokerServer Server { get; } = new("12345678909") { Aprovar = true };
    public BrokerFixture() => Server.Start(0);
    public void Dispose() => Server.Stop();
}

public class TefTcpClientTests(BrokerFixture broker) : IClassFixture<BrokerFixture>
{
    private async Task<TefTcpClient> Conectado(TefModelo modelo = TefModelo.PayGoWeb)
    {
        var tef = new TefTcpClient { Host = "127.0.0.1", Port = broker.Server.Port, Modelo = modelo, PortaPinPad = "AUTO_USB" };
        await tef.ConnectAsync();
        return tef;
    }

    [Fact]
    public async Task ConectaEInicializa()
    {
        var tef = await Conectado();
        Assert.True(tef.IsConnected);
        await tef.Inicializar();
        Assert.True(tef.Inicializado);
    }

    [Fact]
    public async Task InicializacaoRecusadaLancaMensagemDoBroker()
    {
        var tef = await Conectado(TefModelo.Nenhum);
        var ex = await Assert.ThrowsAsync<ApplicationException>(tef.Inicializar);
        Assert.Contains("Modelo de TEF não suportado", ex.Message);
        Assert.False(tef.Inicializado);
    }

    [Fact]
    public async Task PagamentoRespondeMenuDoBroker()
    {
        var tef = await Conectado();
        await tef.Inicializar();
        string[]? opcoes = null;
        tef.QuandoPerguntarMenu += (_, e) => { opcoes = e.Opcoes; e.ItemSelecionado = Array.IndexOf(e.Opcoes!, "DEBITO"); };

        var ret = await tef.EfetuarPagamento("VENDA-1", 25.90m, parcelas: 1);

        Assert.Equal(["CREDITO", "DEBITO"], opcoes!);
        Assert.True(ret!.Value.Sucesso);
        Assert.Equal(25.90m, ret.Value.ValorTotal);
        Assert.Equal("DEBITO", ret.Value.ModalidadePagto);
        Assert.Equal("VENDA-1", ret.Value.Finalizacao);
    }

    [Fact]
    public async Task ErroNoEventoDoAppNaoParaORecebimento()
    {
        var tef = await Conectado();
        await tef.Inicializar();
        tef.QuandoExibirMensagem += (_, _) => throw new InvalidOperationException("tela fechada");
        tef.QuandoPerguntarMenu += (_, e) => e.ItemSelecionado = 0;

        var ret = await tef.EfetuarPagamento("VENDA-5", 10m).WaitAsync(TimeSpan.FromSeconds(30));

        Assert.True(ret!.Value.Sucesso);
    }

    [Fact]
    public async Task CancelaPagamentoAprovadoUmaVez()
    {
        var tef = await Conectado();
        await tef.Inicializar();
        tef.QuandoPerguntarMenu += (_, e) => e.ItemSelecionado = 0;
        var pagto = (await tef.EfetuarPagamento("VENDA-3", 40m))!.Value;

        async Task<bool> Cancelar(decimal valor) => (await tef.CancelarPagamento(pagto.NSU, pagto.CodigoAutorizacaoTransacao,
            pagto.DataHoraTransacaoLocal!.Value, valor, pagto.Finalizacao, pagto.Rede)).Value;

        Assert.False(await Cancelar(41m));
        Assert.True(await Cancelar(40m));
        Assert.False(await Cancelar(40m));
    }

    [Fact]
    public async Task AdministrativaPedeSenhaEFinaliza()
    {
        var tef = await Conectado();
        await tef.Inicializar();
        var finalizadas = new List<(bool, string)>();
        var respostas = new Queue<(string, bool)>([("1234", false), ("1234", true)]);
        tef.QuandoPerguntarCampo += (_, e) =>
        {
            Assert.True(e.DefinicaoCampo.OcultarDadosDigitados);
            (e.Resposta, e.Cancelado) = respostas.Dequeue();
            e.Validado = true;
        };
        tef.QuandoFinalizarOperacao += (_, e) => finalizadas.Add((e.RespostaTEF.Sucesso, e.RespostaTEF.TextoEspecialOperador));

        await tef.EfetuarAdministrativa(TefOperacao.Administrativo, "ADM-1");
        await tef.EfetuarAdministrativa(TefOperacao.Fechamento);

        Assert.Equal([(true, "OPERACAO ADMINISTRATIVA 2 CONCLUIDA"), (false, "OPERACAO CANCELADA")], finalizadas);
    }

    [Fact]
    public async Task PinPadMensagemDadoEMenu()
    {
        var tef = await Conectado();
        await tef.Inicializar();

        await tef.ExibirMensagemPinPad("DIGITE O CPF");
        Assert.Equal("12345678909", await tef.ObterDadoPinPad(TefDadoPinPad.CPF, 30000, 11, 11));
        Assert.Equal("1234", await tef.ObterDadoPinPad(TefDadoPinPad.QuatroUltDigitos, 30000, 4, 4));
        Assert.Equal(0, await tef.MenuPinPad("PARCELAR?", ["SIM", "NAO"]));
    }

    [Fact]
    public async Task OperacaoAntesDeInicializarNaoTemValor()
    {
        var tef = await Conectado();
        Assert.Null(await tef.EfetuarPagamento("VENDA-4", 5m) is { } r ? r.Value : null);
        Assert.Equal(-1, await tef.MenuPinPad("X", ["A"]));
    }
}
