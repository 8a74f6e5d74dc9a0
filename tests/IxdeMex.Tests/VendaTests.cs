/*
 * Drives the point-of-sale forms through the helpers of the Ambiente base class. A sale is built
 * on the sales screen and paid in the Caixa form; the tests then check the Pedido tables, the
 * coupon XML kept in Program.UltimoXml, the printed text, the messages shown and what the back
 * office received. Pedido and Vende set up that sale. Sincroniza runs a screen's send timer
 * handler directly, so sending and marking happen before the next assert. Most tests call
 * CarregaLoja first.
 */
using System.Linq;
using System.Reflection;
using Xunit;

namespace IxdeMex.Tests
{
    /// <summary>Checkout, sending the sales to the back office, cancelling the last coupon.</summary>
    public class VendaTests : Ambiente
    {
        /// <summary>Two juices and a water on the sales screen, then "Finalizar Pedido".</summary>
        private Caixa Pedido()
        {
            // Three clicks give three units in all (two Suco, one Agua), the quantity the tests
            // read back from Pedido_item or from Program.ModelTela.
            var tela = TelaDeVendas();
            var produtos = BotoesDeProduto(tela);
            Clica(produtos["Suco"]);
            Clica(produtos["Suco"]);
            Clica(produtos["Agua"]);
            Invoca(tela, "BtnFinalizar_Click");
            // Single throws if no Caixa form is open or if more than one is.
            var caixa = System.Windows.Forms.Application.OpenForms.OfType<Caixa>().Single();
            // The three TxForma boxes, one per payment method, may not exist yet when the form
            // opens; indexing them earlier could fail.
            Espera(() => caixa.Controls.Find("TxForma", true).Length == 3);
            return caixa;
        }

        private void Vende()
        {
            var caixa = Pedido();
            // The order totals 16, so 20 tendered in the first box leaves 4 change; the stored
            // payment is still 16, the total and not the tendered amount.
            caixa.Controls.Find("TxForma", true)[0].Text = 20m.ToString();
            Clica(Acha(caixa, "BtnConfirmar"));
        }

        private void Sincroniza(System.Windows.Forms.Form tela = null)
        {
            // Without a screen given, a new Alimentacao is used; the till test passes a Mercado to
            // run the older screen's timer.
            tela = tela ?? new Alimentacao();
            // The handler is called with a null sender and empty event args, as no timer tick is
            // waited for.
            tela.GetType().GetMethod("TimerEnvioDados_Tick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tela, new object[] { null, System.EventArgs.Empty });
        }

        [Fact]
        public void Venda_paga_grava_o_pedido_emite_o_cupom_e_imprime()
        {
            CarregaLoja();
            Vende();

            // A new sale stays at Sincronizado = 0 until a timer run sends it; user 7 is the one
            // the tests log in as.
            Assert.Equal(1, Valor<int>("select count(*) from Pedido where IdUsuario = 7 and Sincronizado = 0"));
            Assert.Equal(3, Valor<int>("select sum(Qtd) from Pedido_item"));
            Assert.Equal(16m, Valor<decimal>("select sum(VlTotal) from Pedido_Pagamento"));
            // The order row keeps the full coupon XML, so it contains the coupon's Id.
            Assert.Contains(Program.UltimoXml.InfCFe.Id, Valor<string>("select XmlNota from Pedido"));
            Assert.Equal(16m, Program.UltimoXml.InfCFe.Total.VCFe);
            var suco = Program.UltimoXml.InfCFe.Det.Single(d => d.XProd == "Suco");
            Assert.Equal("101", suco.CProd);
            Assert.Equal("20098990", suco.NCM);
            var recibo = Impresso();
            Assert.Contains("2 x Suco", recibo);
            Assert.Contains("TOTAL R$", recibo);
            Assert.Contains("Troco", recibo);
            Assert.Contains("CUPOM FISCAL ELETRONICO", recibo);
            // After a paid sale the cart is emptied and the main window is shown again.
            Assert.Empty(Program.ModelTela);
            Assert.True(Program.Sistema.Visible);
        }

        [Fact]
        public void Pagamento_menor_que_o_total_nao_fecha_a_venda()
        {
            CarregaLoja();
            var caixa = Pedido();
            // Only 10 is entered, in the second box, against a total of 16.
            caixa.Controls.Find("TxForma", true)[1].Text = 10m.ToString();
            Clica(Acha(caixa, "BtnConfirmar"));

            Assert.Contains(Mensagens, m => m.Contains("menor que o total"));
            Assert.Equal(0, Valor<int>("select count(*) from Pedido"));
            // The refused payment leaves all three units in the cart and no order written.
            Assert.Equal(3, Program.ModelTela.Sum(p => p.qtd));
            Assert.Null(Program.UltimoXml);
        }

        [Fact]
        public void So_cupom_nao_fiscal_vende_sem_o_sat()
        {
            CarregaLoja();
            // Every Ajustes row is switched to non-fiscal printing, each saved through its own
            // service instance.
            new QUARANIA.Service.AjustesService().GetAll().ToList().ForEach(a => { a.Imprimir = "So cupom nao fiscal"; new QUARANIA.Service.AjustesService().Update(a); });
            Vende();

            // With no SAT coupon, XmlNota is stored as an empty string and no XML is kept.
            Assert.Equal(1, Valor<int>("select count(*) from Pedido where XmlNota = ''"));
            Assert.Null(Program.UltimoXml);
            Assert.DoesNotContain("CUPOM FISCAL", Impresso());
        }

        [Fact]
        public void Timer_envia_a_venda_e_marca_o_pedido()
        {
            CarregaLoja();
            Vende();

            Sincroniza();

            var pedido = DadosBackOffice()["Pedidos"].Single();
            Assert.Equal(7, (int)pedido["IdUsuario"]);
            // Two juices and one water give two distinct products, 101 (Suco) and 102.
            Assert.Equal(new[] { 101, 102 }, pedido["Produtos"].Select(p => (int)p["IdExterno"]).OrderBy(i => i));
            Assert.Equal(1, (int)pedido["Pagamentos"].Single()["Id_Externo"]);
            Assert.Equal(1, Valor<int>("select Sincronizado from Pedido"));
            // The same timer run also sends the till record.
            Assert.Single(DadosBackOffice()["Caixas"]);
        }

        [Fact]
        public void Timer_confirma_o_caixa_e_envia_o_fechamento_depois()
        {
            CarregaLoja();
            Loga();
            AbreCaixa();

            // The first run confirms the opening, so no till data is left pending.
            Sincroniza();
            Assert.Equal(1, Valor<int>("select Sincronizado from Caixa"));
            Assert.Empty(new QUARANIA.Service.CaixaService().ListaDadosCaixa(new QUARANIA.DAO.Model.CaixaSQL()));

            // A closing of 50 is added afterwards, and the second run sends it on the record
            // already confirmed.
            new QUARANIA.Service.CaixaService().InsereFechamentoCaixa(new QUARANIA.DAO.Model.CaixaSQL { VlCaixaFechamento = "50", IdUsuarioFechamento = 7 });
            Sincroniza();
            Assert.Equal("50", (string)DadosBackOffice()["Caixas"].Single()["VlCaixaFechamento"]);
            Assert.Equal(1, Valor<int>("select Sincronizado from Caixa"));

            // The older sales screen's timer marks the till it sent as well
            new QUARANIA.Service.CaixaService().InsereAberturaCaixa(new QUARANIA.DAO.Model.CaixaSQL { VlCaixaAbertura = "20", IdUsuarioAbertura = 7 });
            // A new opening is sent by the Mercado screen's timer, which must also leave nothing
            // pending.
            Sincroniza(new Mercado());
            Assert.Empty(new QUARANIA.Service.CaixaService().ListaDadosCaixa(new QUARANIA.DAO.Model.CaixaSQL()));
        }

        [Fact]
        public void Recarga_de_produtos_mantem_os_itens_da_venda_pendente()
        {
            CarregaLoja();
            Vende();
            var ajustes = new Ajustes();
            ajustes.Show();

            // Reloading the products must not drop the product ids of the order still waiting to
            // be sent.
            Invoca(ajustes, "button2_Click");
            Assert.Contains(Mensagens, m => m.Contains("Todos os registros sincronizados"));
            Sincroniza();

            Assert.Equal(new[] { 101, 102 }, DadosBackOffice()["Pedidos"].Single()["Produtos"].Select(p => (int)p["IdExterno"]).OrderBy(i => i));
        }

        [Fact]
        public void Fechamento_imprime_o_total_das_vendas_com_centavos()
        {
            CarregaLoja();
            var tela = TelaDeVendas();
            Clica(BotoesDeProduto(tela)["Suco"]);
            Invoca(tela, "BtnFinalizar_Click");
            var caixa = System.Windows.Forms.Application.OpenForms.OfType<Caixa>().Single();
            Espera(() => caixa.Controls.Find("TxForma", true).Length == 3);
            // One juice costs 6.50 (two juices and a water make 16). It is written in the current
            // culture, so the decimal separator matches what the form parses.
            caixa.Controls.Find("TxForma", true)[0].Text = 6.5m.ToString();
            Clica(Acha(caixa, "BtnConfirmar"));

            var ajustes = new Ajustes();
            ajustes.Show();
            Espera(() => ajustes.Controls.Find("TxForma", true).Length == 3);
            // Every payment box is zeroed and only the closing amount is filled before the closing
            // is printed.
            foreach (var forma in ajustes.Controls.Find("TxForma", true)) forma.Text = "0";
            Acha(ajustes, "TxFechamento").Text = "50";
            Invoca(ajustes, "BtnFundo_Click");

            // The line must end with the cents, for example "R$6.50" where the culture uses a dot.
            Assert.Contains(Impresso().Split('\n'), l => l.StartsWith("Total Pedidos=1") && l.TrimEnd().EndsWith("R$" + 6.5m.ToString("N2")));
        }

        [Fact]
        public void Botao_sincronizar_pedidos_envia_e_o_timer_marca()
        {
            CarregaLoja();
            Vende();
            var ajustes = new Ajustes();
            ajustes.Show();

            // The handler is async, so the test waits for its message instead of asserting at
            // once.
            Invoca(ajustes, "button1_ClickAsync");
            Espera(() => Mensagens.Any(m => m.Contains("Sincronizados com sucesso")));

            Assert.Single(DadosBackOffice()["Pedidos"]);
            // The timer finds the order already sent: it does not send it a second time, only
            // marks it.
            Sincroniza();
            Assert.Single(DadosBackOffice()["Pedidos"]);
            Assert.Equal(1, Valor<int>("select Sincronizado from Pedido"));
        }

        [Fact]
        public void Back_office_que_recusa_a_chave_deixa_o_pedido_pendente()
        {
            // The back office runs with a different key and refuses the data.
            IniciaBackOffice("outra-chave");
            Loga();
            // The order is written straight through the service: one payment of 5, no products,
            // user 7.
            new QUARANIA.Service.PagamentosService().InserePedidoCompleto(
                new System.Collections.Generic.List<QUARANIA.DAO.Model.PagamentosSQL> { new QUARANIA.DAO.Model.PagamentosSQL { ID = 1, Valor = "5" } },
                new System.Collections.Generic.List<QUARANIA.DAO.Model.ProdutosSQL>(), 7);

            Sincroniza();

            Assert.Empty(DadosBackOffice()["Pedidos"]);
            Assert.Equal(0, Valor<int>("select Sincronizado from Pedido"));

            // The Sincronizar button reports the refusal instead of success
            var ajustes = new Ajustes();
            ajustes.Show();
            Invoca(ajustes, "button1_ClickAsync");
            Espera(() => Mensagens.Any(m => m.Contains("Erros encontrados")));
            Assert.DoesNotContain(Mensagens, m => m.Contains("Sincronizados com sucesso"));
        }

        [Fact]
        public void Ajustes_mostra_a_forma_sem_imagem_e_avisa_da_imagem_invalida()
        {
            Loga();
            // The first payment method gets an empty image; the form must still build all three
            // boxes without any message.
            var pagamentos = new QUARANIA.Service.Repositorio<QUARANIA.DAO.Model.Tabelas.Pagamentos>();
            var formas = pagamentos.GetAll().ToList();
            formas[0].Imagem = "";
            pagamentos.Update(formas[0]);
            var ajustes = new Ajustes();
            ajustes.Show();
            Assert.Equal(3, ajustes.Controls.Find("TxForma", true).Length);
            Assert.Empty(Mensagens);

            // A value that is not an image makes a later Ajustes form report an error.
            formas[1].Imagem = "nao e imagem";
            pagamentos.Update(formas[1]);
            new Ajustes().Show();
            Espera(() => Mensagens.Any());
            Assert.Contains(Mensagens, m => m.Contains("Erros encontrados"));
        }

        [Fact]
        public void Cancelar_ultima_nota_pelo_sat_imprime_o_cancelamento_uma_vez()
        {
            CarregaLoja();
            Vende();
            // Dropping the first three characters of the coupon Id gives the key printed as the
            // barcode.
            var chave = Program.UltimoXml.InfCFe.Id.Substring(3);
            var ajustes = new Ajustes();
            ajustes.Show();

            Invoca(ajustes, "button8_Click");

            Assert.Contains(Mensagens, m => m.Contains("cancelada com sucesso"));
            var impresso = Impresso();
            Assert.Contains("DADOS DO CUPOM FISCAL ELETRONICO CANCELADO", impresso);
            Assert.Contains("[CODE128 " + chave + "]", impresso);

            // A second cancel of the same coupon fails and must print nothing more.
            Invoca(ajustes, "button8_Click");
            Assert.Contains(Mensagens, m => m.Contains("Ocorreu um erro no cancelamento"));
            Assert.Equal(impresso, Impresso());
        }
    }
}
