/*
 * Exercises DAO rules on a freshly built schema. A new synchronization replaces users and menus, a
 * zero menu filter lists every product that has a category, and a till closes only while open.
 * Font settings are only updated, never inserted, and the closing sum counts each non-ignored
 * payment once. Data goes in through the DAOs or through Banco's raw SQL, and is read back the
 * same way.
 */
using System.Collections.Generic;
using System.Linq;
using QUARANIA.DAO.Model;
using Xunit;

namespace QUARANIA.DAO.Tests
{
    /// <summary>Rules the jobs rest on: re-synchronizing, product filters, till state, totals.</summary>
    public class RegrasTests : Banco
    {
        [Fact]
        public void Nova_sincronizacao_substitui_usuarios_e_menus()
        {
            var sinc = new SincronizacaoDAO();
            sinc.InsereUsuarios(new List<UsuariosSQL> { new UsuariosSQL { Nome = "Ana", login = "ana", senha = "1" } });
            sinc.InsereMenus(new List<MenusSQL> { new MenusSQL { Nome = "Bebidas", ID_Externo = 10 } });

            // The second sync call must replace, not append: the first login stops working and
            // only the new menu remains.
            sinc.InsereUsuarios(new List<UsuariosSQL> { new UsuariosSQL { Nome = "Bia", login = "bia", senha = "2" } });
            sinc.InsereMenus(new List<MenusSQL> { new MenusSQL { Nome = "Doces", ID_Externo = 30 } });

            Assert.Null(new UsuarioDAO().Login(new UsuariosSQL { login = "ana", senha = "1" }));
            Assert.NotNull(new UsuarioDAO().Login(new UsuariosSQL { login = "bia", senha = "2" }));
            Assert.Equal(new[] { "Doces" }, new MenusDAO().ListarMenusSQL(new MenusSQL()).Select(m => m.Nome));
        }

        [Fact]
        public void Sem_menu_lista_todos_os_produtos_com_categoria()
        {
            new SincronizacaoDAO().InsereMenus(new List<MenusSQL> { new MenusSQL { Nome = "Bebidas", ID_Externo = 10 }, new MenusSQL { Nome = "Doces", ID_Externo = 30 } });
            // Products point to menus through IdMenuExterno; 10 and 30 match the synced menus, 99
            // matches none.
            Executa("insert into Produtos (Nome, Preco, IdMenuExterno) values ('Suco','6.5',10), ('Bolo','9',30), ('Avulso','1',99)");
            // Links products to the synced menus before listing; the product with 99 stays
            // unlinked and is expected to be left out.
            new SincronizacaoDAO().AjustaRelacionamento();

            var todos = new ProdutosDAO().ListarProdutos(new ProdutosSQL { IDMenu = 0 });

            Assert.Equal(new[] { "Bolo", "Suco" }, todos.Select(p => p.Nome).OrderBy(n => n));
        }

        [Fact]
        public void Fechamento_so_fecha_o_caixa_aberto()
        {
            var caixa = new CaixaDAO();
            // With no open till, closing is expected to do nothing, so no till data comes back.
            caixa.InsereFechamentoCaixa(new CaixaSQL { VlCaixaFechamento = "1", IdUsuarioFechamento = 1 });
            Assert.Null(caixa.DadosCaixa(new CaixaSQL()));

            caixa.InsereAberturaCaixa(new CaixaSQL { VlCaixaAbertura = "50", IdUsuarioAbertura = 1 });
            caixa.InsereFechamentoCaixa(new CaixaSQL { VlCaixaFechamento = "80", IdUsuarioFechamento = 1 });
            // Opening at 50, closing at 80 and opening again at 60 must close only row 1 and leave
            // exactly one open row, the new one.
            caixa.InsereAberturaCaixa(new CaixaSQL { VlCaixaAbertura = "60", IdUsuarioAbertura = 1 });

            Assert.Equal("80", Valor<string>("select VlCaixaFechamento from Caixa where ID = 1"));
            Assert.Equal(1, Valor<int>("select count(*) from Caixa where VlCaixaFechamento is null"));
        }

        [Fact]
        public void Gravar_letra_sem_ajustes_nao_cria_linha()
        {
            // With no Ajustes row, the font write is expected to update nothing rather than insert
            // a row.
            new AjustesDAO().GravaFonts(new AjustesIniciaisSQL { FontProdutos = 20, FontPagamento = 20 });
            Assert.Null(new AjustesDAO().RetornaFonts(new AjustesIniciaisSQL()));
        }

        [Fact]
        public void Soma_do_fechamento_conta_cada_pagamento_uma_vez_e_ignora_os_marcados()
        {
            // Payment 2 carries Ignora 1, so orders paid with it must not count in the closing
            // sum.
            Executa("insert into Pagamentos (Nome, Id_Externo, Ignora) values ('Dinheiro', 1, 0), ('Cortesia', 2, 1)");
            var caixa = new CaixaDAO();
            var pagamento = new PagamentoDAO();
            // Each order totals 5 + 8 = 13.
            var itens = new List<ProdutosSQL> { new ProdutosSQL { ID = 1, Preco = 5m, Qtd = 1 }, new ProdutosSQL { ID = 2, Preco = 8m, Qtd = 1 } };

            caixa.InsereAberturaCaixa(new CaixaSQL { VlCaixaAbertura = "0", IdUsuarioAbertura = 1 });
            pagamento.InserePedidoCompleto(new List<PagamentosSQL> { new PagamentosSQL { ID = 1, Valor = "13" } }, itens, 1);
            pagamento.InserePedidoCompleto(new List<PagamentosSQL> { new PagamentosSQL { ID = 2, Valor = "13" } }, itens, 1);
            // While the till is still open, the sum has no total.
            Assert.Null(caixa.SomaFechamento(new SomaFechamento()).ValorTotal);

            caixa.InsereFechamentoCaixa(new CaixaSQL { VlCaixaFechamento = "13", IdUsuarioFechamento = 1 });
            var soma = caixa.SomaFechamento(new SomaFechamento());

            // Of the two orders of 13, only the one paid with payment 1 counts: one order, total
            // 13. The total comes back as text, hence the invariant-culture parse.
            Assert.Equal("1", soma.QtdPedidos);
            Assert.Equal(13m, decimal.Parse(soma.ValorTotal, System.Globalization.CultureInfo.InvariantCulture));
        }
    }
}
