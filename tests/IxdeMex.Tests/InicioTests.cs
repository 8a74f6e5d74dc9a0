/*
 * Tests the store's first data load, login, sales screen, settings screen and stock entry by
 * driving real forms through helpers of the Ambiente base class and checking the database with
 * Valor. Most tests start with CarregaLoja, then log in with Loga or through the login form. Later
 * assertions rely on the loaded data: user "caixa" with password "1234", menus Bebidas and
 * Lanches, products Suco, Agua and X-Burguer, and three payment methods. Private handlers are run
 * by name with Invoca, and screens that fill in later are awaited with Espera.
 */
using System.Linq;
using System.Windows.Forms;
using QUARANIA.DAO;
using QUARANIA.DAO.Model;
using Xunit;

namespace IxdeMex.Tests
{
    /// <summary>First data, login, sales screen, settings screen.</summary>
    public class InicioTests : Ambiente
    {
        [Fact]
        public void Primeira_carga_traz_usuarios_menus_e_produtos_do_back_office()
        {
            // Before the store is loaded, Ajustes already holds one row and Pagamentos three.
            Assert.Equal(1, Valor<int>("select count(*) from Ajustes"));
            Assert.Equal(3, Valor<int>("select count(*) from Pagamentos"));

            CarregaLoja();

            Assert.Equal("Lanchonete Teste", Valor<string>("select nome_loja from Ajustes"));
            // Suco at 6.5 with 20 in stock is the base of the sums in the sales and stock tests
            // below.
            Assert.Equal(new[] { "Bebidas", "Lanches" }, new MenusDAO().ListarMenusSQL(new MenusSQL()).Select(m => m.Nome));
            var bebidas = new ProdutosDAO().ListarProdutos(new ProdutosSQL { IDMenu = Valor<int>("select ID from Categorias where Nome = 'Bebidas'") });
            Assert.Equal(new[] { "Suco", "Agua" }, bebidas.Select(p => p.Nome));
            Assert.Equal(6.5m, bebidas[0].Preco);
            Assert.Equal(20, Valor<int>("select QtdEstoque from Produtos where Nome = 'Suco'"));
        }

        [Fact]
        public void Login_aceita_o_usuario_e_recusa_senha_errada()
        {
            CarregaLoja();
            // A wrong password leaves no user logged in (nome stays null) and shows a message; the
            // same form then accepts the right password and takes the user's remote id 7.
            using (var login = new PDVAlimentacao())
            {
                Acha(login, "TxLogin").Text = "caixa";
                Acha(login, "TxSenha").Text = "errada";
                Clica(Acha(login, "BtnEntrar"));
                Assert.Null(Program.UsuarioLogado.nome);
                Assert.Contains("invalidos", Acha(login, "LblMensagem").Text);

                Acha(login, "TxSenha").Text = "1234";
                Clica(Acha(login, "BtnEntrar"));
                Assert.Equal("Caixa 1", Program.UsuarioLogado.nome);
                Assert.Equal(7, Program.UsuarioLogado.IdRemoto);
            }
        }

        [Fact]
        public void Tela_de_vendas_mostra_menus_e_soma_o_pedido()
        {
            CarregaLoja();
            var tela = TelaDeVendas();

            // The product buttons of both menus are present at once, keyed by product name.
            var produtos = BotoesDeProduto(tela);
            Assert.Equal(new[] { "Agua", "Suco", "X-Burguer" }, produtos.Keys.OrderBy(n => n));
            Assert.Equal("Finalizar Pedido", Acha(tela, "BtnFinalizar").Text);
            // TimerEnvioDados is a private field, so it is read by reflection; it must already be
            // running once the sales screen is shown.
            var timer = (Timer)typeof(Alimentacao).GetField("TimerEnvioDados", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(tela);
            Assert.True(timer.Enabled);

            // Two Suco at 6.5 and one Agua make 16.0, so Agua is priced 3.0: 2 × 6.5 + 3.0 = 16.0.
            Clica(produtos["Suco"]);
            Clica(produtos["Suco"]);
            Clica(produtos["Agua"]);
            Assert.Equal(16.0m, Program.ModelTela.Sum(p => p.LbPreco * p.qtd));
            Assert.Equal("R$ " + 16.0m, Acha(tela, "LblPreco").Text);
            Assert.True(Acha(tela, "BtnFinalizar").Enabled);

            // A button tagged "Btn_" plus an order item's ID takes one unit off that item: Suco
            // goes from 2 to 1, and Agua, at 1, leaves the order entirely, bringing the total to
            // 6.5.
            var menos = Todos(tela).OfType<Button>().Where(b => (b.Tag ?? "").ToString().StartsWith("Btn_")).ToList();
            Clica(menos.First(b => b.Tag.ToString() == "Btn_" + Program.ModelTela.First(p => p.LbText == "Suco").ID));
            Assert.Equal(1, Program.ModelTela.First(p => p.LbText == "Suco").qtd);
            Clica(Todos(tela).OfType<Button>().First(b => (b.Tag ?? "").ToString() == "Btn_" + Program.ModelTela.First(p => p.LbText == "Agua").ID));
            Assert.DoesNotContain(Program.ModelTela, p => p.LbText == "Agua");
            Assert.Equal("R$ " + 6.5m, Acha(tela, "LblPreco").Text);

            // Clicking the Lanches menu button shows Painel_1 and hides Painel_0.
            Clica(Todos(tela).OfType<Button>().First(b => b.Text == "Lanches"));
            Assert.True(Acha(tela, "Painel_1").Visible);
            Assert.False(Acha(tela, "Painel_0").Visible);
        }

        [Fact]
        public void Sem_caixa_aberto_a_tela_pede_abertura()
        {
            // No register is opened here, so the finalize button reads "Caixa Fechado" and no
            // control tagged "Menu_" is built; Espera waits up to 3000 for the text to change.
            CarregaLoja();
            Loga();
            var tela = new Alimentacao();
            tela.Show();
            Espera(() => Acha(tela, "BtnFinalizar").Text.StartsWith("Caixa Fechado"), 3000);

            Assert.StartsWith("Caixa Fechado", Acha(tela, "BtnFinalizar").Text);
            Assert.DoesNotContain(Todos(tela), c => (c.Tag ?? "").ToString().StartsWith("Menu_"));
        }

        [Fact]
        public void Ajustes_abre_e_fecha_o_caixa_com_relatorio_impresso()
        {
            CarregaLoja();
            Loga();
            var abertura = new Ajustes();
            abertura.Show();
            // The value typed in TxAbertura is stored as VlCaixaAbertura of the register row that
            // has no closing user yet.
            Acha(abertura, "TxAbertura").Text = "100";
            Invoca(abertura, "BtnAbertura_Click");
            Assert.Equal("100", Valor<string>("select VlCaixaAbertura from Caixa where IdUsuarioFechamento is null"));

            // A new Ajustes form, with the register now open, builds one enabled TxForma box per
            // payment method (three here) and disables the opening button.
            var fechamento = new Ajustes();
            fechamento.Show();
            Espera(() => fechamento.Controls.Find("TxForma", true).Length == 3);
            var formas = fechamento.Controls.Find("TxForma", true);
            Assert.True(formas.All(t => t.Enabled));
            Assert.False(Acha(fechamento, "BtnAbertura").Enabled);
            // Amounts 150, 80 and 0 go to the three methods and 50 stays in the drawer; closing
            // stores 50 as VlCaixaFechamento, writes one Fechamento row per method and prints a
            // report with the user's name and the opening value.
            formas[0].Text = "150";
            formas[1].Text = "80";
            formas[2].Text = "0";
            Acha(fechamento, "TxFechamento").Text = "50";
            Invoca(fechamento, "BtnFundo_Click");

            Assert.Equal("50", Valor<string>("select VlCaixaFechamento from Caixa"));
            Assert.Equal(3, Valor<int>("select count(*) from Fechamento"));
            var relatorio = Impresso();
            Assert.Contains("Fechamento de caixa", relatorio);
            Assert.Contains("Dinheiro", relatorio);
            Assert.Contains("150", relatorio);
            Assert.Contains("Valor de abertura", relatorio);
            Assert.Contains("Nome: Caixa 1", relatorio);
        }

        [Fact]
        public void Fechamento_recusado_com_forma_de_pagamento_vazia()
        {
            AbreCaixa();
            Loga();
            var ajustes = new Ajustes();
            ajustes.Show();
            Espera(() => ajustes.Controls.Find("TxForma", true).Length == 3);
            // All three TxForma boxes are left empty, so closing is refused with a message,
            // VlCaixaFechamento stays null and nothing is printed.
            Acha(ajustes, "TxFechamento").Text = "50";
            Invoca(ajustes, "BtnFundo_Click");

            Assert.Contains(Mensagens, m => m.Contains("precisam estar preenchidos"));
            Assert.Null(Valor<string>("select VlCaixaFechamento from Caixa"));
            Assert.Equal("", Impresso());
        }

        [Fact]
        public void Ajustes_de_letra_impressora_e_mensagem_do_sat()
        {
            Loga();
            var ajustes = new Ajustes();
            ajustes.Show();
            // Each group of settings is saved by its own handler on a fresh Ajustes form:
            // button7_Click_1 for font sizes, button3_Click for the printer, button9_Click for the
            // SAT message.
            Acha(ajustes, "TxLetraProdutos").Text = "16";
            Acha(ajustes, "TxLetraPagamentos").Text = "14";
            Invoca(ajustes, "button7_Click_1");
            Assert.Equal(16, new AjustesDAO().RetornaFonts(new AjustesIniciaisSQL()).FontProdutos);

            ajustes = new Ajustes();
            ajustes.Show();
            Acha(ajustes, "TxColuna").Text = "40";
            Acha(ajustes, "TxtImpressora").Text = "Balcao";
            Acha(ajustes, "CbModeloImpressora").Text = "Epson";
            Invoca(ajustes, "button3_Click");
            ajustes = new Ajustes();
            ajustes.Show();
            Acha(ajustes, "TxMensagem").Text = "Volte sempre";
            Invoca(ajustes, "button9_Click");

            // One query joins the four printer and message columns with '|' to check them in a
            // single read.
            Assert.Equal("Balcao|Epson|40|Volte sempre", Valor<string>("select Impressora || '|' || MarcaImpressora || '|' || ColunasImpressora || '|' || MsgSat from Ajustes"));
            Assert.Equal(14, Valor<int>("select FontPagamento from Ajustes"));
        }

        [Fact]
        public void Entrada_de_estoque_soma_a_quantidade()
        {
            CarregaLoja();
            Loga();
            var estoque = new EntradaEstoque(Program.UsuarioLogado);
            estoque.Show();
            // DgProdutos columns as used here: 1 is the name, 5 the stock, 6 the quantity entered,
            // 7 the reason; setting the cells is enough to update both the grid and Produtos.
            var grade = (DataGridView)Acha(estoque, "DgProdutos");
            var suco = grade.Rows.Cast<DataGridViewRow>().First(r => (string)r.Cells[1].Value == "Suco");
            Assert.Equal(20, suco.Cells[5].Value);

            // Entering 5 on Suco's stock of 20 gives 25.
            suco.Cells[6].Value = 5;
            suco.Cells[7].Value = "Compra";

            Assert.Equal(25, Valor<int>("select QtdEstoque from Produtos where Nome = 'Suco'"));
            Assert.Equal(25, suco.Cells[5].Value);

            // A corrected quantity moves the stock by the difference only.
            suco.Cells[6].Value = 7;
            // The corrected 7 is measured against the 5 already applied, so 25 + (7 − 5) = 27, not
            // 25 + 7 = 32.
            Assert.Equal(27, Valor<int>("select QtdEstoque from Produtos where Nome = 'Suco'"));
        }

        [Fact]
        public void Logoff_volta_ao_login_e_entra_com_outro_usuario()
        {
            CarregaLoja();
            // Another user is set as logged in; after logoff through button4_Click the test waits
            // for Program.Sistema to be visible and expects "Caixa 1" to be logged in again.
            Program.UsuarioLogado = new Models.ModelUsuarioLogado { nome = "Outro", IdRemoto = 1 };
            var ajustes = new Ajustes();
            ajustes.Show();

            Invoca(ajustes, "button4_Click");
            Espera(() => Program.Sistema.Visible);

            Assert.Equal("Caixa 1", Program.UsuarioLogado.nome);
            Assert.True(Program.Sistema.Visible);
        }
    }
}
