/*
 * Runs the point-of-sale DAOs end to end against the database that Banco provides. Data is seeded
 * either through the sync DAO, as the back office would send it, or through raw SQL with Executa,
 * then read back the way the screens do. Each test pairs a write path with its read path: user
 * sync then login, menu and product sync then listing, opening then closing the till, seeding then
 * saving font sizes, and a sale stored as pending then confirmed.
 */
using System.Collections.Generic;
using System.Linq;
using QUARANIA.DAO.Model;
using Xunit;

namespace QUARANIA.DAO.Tests
{
    /// <summary>One round trip per job of the point-of-sale screens, through the DAO calls they make.</summary>
    public class JornadasTests : Banco
    {
        [Fact]
        public void Login_com_os_usuarios_do_back_office()
        {
            new SincronizacaoDAO().InsereUsuarios(new List<UsuariosSQL>
            {
                new UsuariosSQL { Nome = "Ana", login = "ana", senha = "123", IdRemoto = 7 },
                new UsuariosSQL { Nome = "Bia", login = "bia", senha = "456", IdRemoto = 8 },
            });

            var logado = new UsuarioDAO().Login(new UsuariosSQL { login = "ana", senha = "123" });
            Assert.Equal("Ana", logado.Nome);
            Assert.Equal(7, logado.IdRemoto);

            // Login checks login and password together. Another user's password or an unknown
            // login returns null, not an exception.
            Assert.Null(new UsuarioDAO().Login(new UsuariosSQL { login = "ana", senha = "456" }));
            Assert.Null(new UsuarioDAO().Login(new UsuariosSQL { login = "zé", senha = "123" }));
        }

        [Fact]
        public void Menus_e_produtos_da_tela_de_vendas()
        {
            new SincronizacaoDAO().InsereMenus(new List<MenusSQL>
            {
                new MenusSQL { Nome = "Bebidas", ID_Externo = 10 },
                new MenusSQL { Nome = "Lanches", ID_Externo = 20 },
            });
            new ProdutosDAO().InsereProduto(new List<ProdutosSQL>
            {
                new ProdutosSQL { Nome = "Suco", Preco = 6.5m, Imagem = "aW1n", IdExterno = 101, IdMenuExterno = 10 },
                new ProdutosSQL { Nome = "X-Burguer", Preco = 18m, Imagem = "", IdExterno = 201, IdMenuExterno = 20 },
            });
            // This runs after both inserts. The listing by IDMenu below relies on it to link each
            // product's IdMenuExterno to the local ID of the menu with the matching ID_Externo,
            // here 10 to the Bebidas row.
            new SincronizacaoDAO().AjustaRelacionamento();

            var menus = new MenusDAO().ListarMenusSQL(new MenusSQL());
            // The names are compared as an ordered sequence, so menus are expected back in
            // insertion order.
            Assert.Equal(new[] { "Bebidas", "Lanches" }, menus.Select(m => m.Nome));

            var bebidas = new ProdutosDAO().ListarProdutos(new ProdutosSQL { IDMenu = menus[0].ID });
            var suco = Assert.Single(bebidas);
            Assert.Equal("Suco", suco.Nome);
            Assert.Equal(6.5m, suco.Preco);
            Assert.Equal("aW1n", suco.Imagem);

            var capturado = new ProdutosDAO().CapturaProduto(suco.ID);
            Assert.Equal("Suco", capturado.Nome);
            Assert.Equal(6.5m, capturado.Preco);
        }

        [Fact]
        public void Abertura_e_fechamento_do_caixa()
        {
            // Opening and closing both use user ID 1, which assumes this is the first row in
            // Usuarios.
            Executa("insert into Usuarios (Nome, Login, Senha, IdRemoto) values ('Ana','ana','1','7')");
            var caixa = new CaixaDAO();

            caixa.InsereAberturaCaixa(new CaixaSQL { VlCaixaAbertura = "100", IdUsuarioAbertura = 1 });
            var aberto = caixa.DadosCaixa(new CaixaSQL());
            Assert.Equal("100", aberto.VlCaixaAbertura);
            Assert.Equal("Ana", aberto.UsuarioAbertura);
            // The closing value stays null until InsereFechamentoCaixa runs.
            Assert.Null(aberto.VlCaixaFechamento);

            caixa.InsereFechamentoCaixa(new CaixaSQL { VlCaixaFechamento = "250", IdUsuarioFechamento = 1 });
            new PagamentoDAO().InsereFechamento(new List<FechamentoSQL>
            {
                new FechamentoSQL { IdPagamento = 1, ValorPG = "150" },
                new FechamentoSQL { IdPagamento = 2, ValorPG = "100" },
            });

            var fechado = caixa.DadosCaixa(new CaixaSQL());
            Assert.Equal("250", fechado.VlCaixaFechamento);
            Assert.Equal("Ana", fechado.UsuarioFechamento);
            Assert.NotNull(fechado.DataHoraFechamento);
            // InsereFechamento must have stamped both payment rows with a Data value for this
            // count to be 2.
            Assert.Equal(2, Valor<int>("select count(*) from Fechamento where Data is not null"));
            // A single row after closing shows that closing updates the open till record rather
            // than adding a new one.
            Assert.Single(caixa.ListaDadosCaixa(new CaixaSQL()));
        }

        [Fact]
        public void Ajustes_de_letra()
        {
            new SincronizacaoDAO().InsereAjustesIniciais(new AjustesIniciaisSQL { FontProdutos = 12, FontPagamento = 10, nome_loja = "Loja" });
            var ajustes = new AjustesDAO();
            Assert.Equal(12, ajustes.RetornaFonts(new AjustesIniciaisSQL()).FontProdutos);

            // This overwrites the sizes seeded by InsereAjustesIniciais, so FontProdutos goes from
            // 12 to 16.
            ajustes.GravaFonts(new AjustesIniciaisSQL { FontProdutos = 16, FontPagamento = 11 });

            var fonts = ajustes.RetornaFonts(new AjustesIniciaisSQL());
            Assert.Equal(16, fonts.FontProdutos);
            Assert.Equal(11, fonts.FontPagamento);
        }

        [Fact]
        public void Pedido_completo_pendente_ate_confirmado_pelo_back_office()
        {
            Executa("insert into Produtos (Nome, Preco, IdExterno) values ('Suco','6.5',101)");
            Executa("insert into Pagamentos (Nome, Id_Externo, Ignora) values ('Dinheiro', 3, 0)");
            var pagamento = new PagamentoDAO();

            // Payment ID 1 and product ID 1 are the local rows seeded above. The total of 13 is 2
            // × 6.5, and 7 is the user stored on the order.
            pagamento.InserePedidoCompleto(
                new List<PagamentosSQL> { new PagamentosSQL { ID = 1, Valor = "13" } },
                new List<ProdutosSQL> { new ProdutosSQL { ID = 1, Preco = 6.5m, Qtd = 2 } }, 7);

            var sinc = new SincronizacaoDAO();
            var pedido = Assert.Single(sinc.ListaPedidosPendentes(new PedidosSQL()));
            Assert.Equal(7, pedido.IdUsuario);
            var item = Assert.Single(sinc.ListarProdutosPendentes(pedido.ID));
            // The pending item carries the product's external ID, 101, not its local ID.
            Assert.Equal(101, item.IdExterno);
            Assert.Equal(2, item.Qtd);
            var pago = Assert.Single(sinc.ListaPagamentosPendentes(pedido.ID));
            Assert.Equal(3, pago.Id_Externo);
            Assert.Equal("13", pago.VlTotal);

            // Confirming takes the order ID as a string and takes the order off the pending list.
            sinc.ConfirmaSincronismo(pedido.ID.ToString());
            Assert.Empty(sinc.ListaPedidosPendentes(new PedidosSQL()));
        }
    }
}
