/*
 * Reads rows still flagged Sincronizado = 0 from a local SQLite database, marks rows as
 * synchronised, and clears or replaces the local Ajustes, Produtos, Categorias, ProdutosCategorias
 * and Usuarios tables. Every method uses the dev connection string while a debugger is attached
 * and the production one otherwise. Each statement runs on a new connection that Dapper opens and
 * closes, so no steps share a transaction and a failure midway keeps the earlier steps.
 * AjustaRelacionamento needs Produtos and Categorias filled first.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Linq;

using Dapper;
using Microsoft.Data.Sqlite;
using SQLitePCL;
using QUARANIA.DAO.Model;


namespace QUARANIA.DAO
{
    public class SincronizacaoDAO
    {
        /// <summary>
        /// Read when the object is built. If the "conexao" entry is missing, the indexer returns
        /// null and the constructor throws NullReferenceException; the same holds for "conexaoDev".
        /// </summary>
        public string ConnectionString = ConfigurationManager.ConnectionStrings["conexao"].ToString();
        public string ConnectionStringDev = ConfigurationManager.ConnectionStrings["conexaoDev"].ToString();

        /// <summary>
        /// Returns each Pedido_item with Sincronizado = 0 as the product's IdExterno plus the
        /// item's Qtd and Valor; an IDPedido of 0 or less covers all orders. The inner joins drop
        /// items that have no matching Produtos or Pedido row.
        /// </summary>
        public List<ProdutoSincSQL> ListarProdutosPendentes(int IDPedido)
        {
            // The trailing spaces keep the fragments apart once joined: for IDPedido 5 the text
            // ends with "Sincronizado = 0", then padding, then "and Pedido.ID = 5".
            string consultaSQL = "select                                                 ";
            consultaSQL += "   Produtos.IdExterno,                                    ";
            consultaSQL += "   Pedido_item.Qtd,                                       ";
            consultaSQL += "   Pedido_item.Valor                                      ";
            consultaSQL += "from Pedido_item                                          ";
            consultaSQL += "inner join Produtos on                                    ";
            consultaSQL += "   Produtos.ID = Pedido_item.ID_Produto                   ";
            consultaSQL += "inner join Pedido on                                      ";
            consultaSQL += "    Pedido.ID = Pedido_item.ID_Pedido                     ";
            consultaSQL += "where Pedido_item.Sincronizado = 0                        ";

            if (IDPedido > 0)
            {
                consultaSQL = consultaSQL + "and Pedido.ID = " + IDPedido.ToString();
            }

            string strConn = ConnectionStringDev;

            if (!Debugger.IsAttached)
            {
                strConn = ConnectionString;
            }

            using (SqliteConnection conn = new SqliteConnection(strConn))
            {
                // Initialises the SQLitePCL native provider before the connection is used; Dapper
                // opens the closed connection for the query and closes it afterwards.
                SQLitePCL.Batteries_V2.Init();

                // Columns map to properties by name, ignoring case, and Dapper buffers all rows
                // before the connection is disposed.
                var retorno = conn.Query<ProdutoSincSQL>(consultaSQL);

                return retorno.ToList();
            }
        }

        /// <summary>
        /// Returns ID, DataHora and IdUsuario of every Pedido with Sincronizado = 0, whatever the
        /// flags on its items or payments.
        /// </summary>
        public List<PedidosSQL> ListaPedidosPendentes(PedidosSQL Itens)
        {
            string consultaSQL = "select               ";
            consultaSQL += "   ID,                  ";
            consultaSQL += "   DataHora,            ";
            consultaSQL += "   IdUsuario            ";
            consultaSQL += "from Pedido             ";
            consultaSQL += " where Sincronizado = 0 ";

            string strConn = ConnectionStringDev;

            if (!Debugger.IsAttached)
            {
                strConn = ConnectionString;
            }

            using (SqliteConnection conn = new SqliteConnection(strConn))
            {
                SQLitePCL.Batteries_V2.Init();

                var retorno = conn.Query<PedidosSQL>(consultaSQL);

                return retorno.ToList();
            }
        }

        /// <summary>
        /// Returns each Pedido_Pagamento row with Sincronizado = 0 as its VlTotal and the
        /// Id_Externo of its Pagamentos row. An IDPedido of 0 or less covers all orders; IDPedido 9
        /// adds "And Pedido_Pagamento.ID_Pedido = 9".
        /// </summary>
        public List<PagamentoSincSQL> ListaPagamentosPendentes(int IDPedido)
        {
            string consultaSQL = "select                             ";
            consultaSQL += "   Pagamentos.Id_Externo,             ";
            consultaSQL += "   Pedido_Pagamento.VlTotal           ";
            consultaSQL += "from Pedido_Pagamento                 ";
            consultaSQL += " inner join Pagamentos on Pedido_Pagamento.ID_Pagamento = Pagamentos.ID ";
            consultaSQL += " where Sincronizado = 0 ";

            if (IDPedido > 0)
            {
                consultaSQL = consultaSQL + "And Pedido_Pagamento.ID_Pedido = " + IDPedido.ToString();
            }

            string strConn = ConnectionStringDev;

            if (!Debugger.IsAttached)
            {
                strConn = ConnectionString;
            }

            using (SqliteConnection conn = new SqliteConnection(strConn))
            {
                SQLitePCL.Batteries_V2.Init();

                var retorno = conn.Query<PagamentoSincSQL>(consultaSQL);

                return retorno.ToList();
            }
        }

        /// <summary>
        /// Flags one Pedido as synchronised. Its Pedido_item and Pedido_Pagamento rows keep
        /// Sincronizado = 0, so the item and payment queries still return them. An unknown ID
        /// updates nothing.
        /// </summary>
        public void ConfirmaUpdate(int IDPedido)
        {
            string consultaSQL = "update Pedido set Sincronizado = 1 where ID = " + IDPedido.ToString();

            string strConn = ConnectionStringDev;

            if (!Debugger.IsAttached)
            {
                strConn = ConnectionString;
            }

            using (SqliteConnection conn = new SqliteConnection(strConn))
            {
                SQLitePCL.Batteries_V2.Init();

                var atualizou = conn.Execute(consultaSQL);
            }
        }

        /// <summary>
        /// Replaces Ajustes with one row in three steps: read the stored Font values, delete all
        /// rows, insert the new row. FontProdutos keeps the stored value while FontPagamento takes
        /// the value from itens, so stored 12/10 with incoming 14/16 gives 12/16, and an empty
        /// table gives 14/16. itens must not be null.
        /// </summary>
        public void InsereAjustesIniciais(AjustesIniciaisSQL itens)
        {
            string consultaSQL = "select FontProdutos, FontPagamento from Ajustes";

            AjustesIniciaisSQL tmp = new AjustesIniciaisSQL();

            string strConn = ConnectionStringDev;

            if (!Debugger.IsAttached)
            {
                strConn = ConnectionString;
            }


            using (SqliteConnection conn = new SqliteConnection(strConn))
            {
                SQLitePCL.Batteries_V2.Init();

                // With no Ajustes row, FirstOrDefault yields null and itens is used instead; with
                // several rows, only the first one read counts.
                tmp = conn.Query<AjustesIniciaisSQL>(consultaSQL).FirstOrDefault() ?? itens;
            }

            // Clears every column, including others the Ajustes model lists, such as Impressora
            // and MsgSat, which the insert does not write back; if the insert fails, the table
            // stays empty.
            consultaSQL = "delete from Ajustes ";
            using (SqliteConnection conn = new SqliteConnection(strConn))
            {
                SQLitePCL.Batteries_V2.Init();

                var atualizou = conn.Execute(consultaSQL);
            }

            // The Font ints are concatenated into the text. The text values go in as parameters,
            // with null becoming an empty string, and Thema is stored in TemaBase64.
            consultaSQL = "insert into Ajustes (TipoLoja, TemaBase64, nome_loja, FontProdutos, FontPagamento) values (@TipoLoja, @Thema, @nome_loja, " + tmp.FontProdutos.ToString() + ", " + itens.FontPagamento.ToString() + ")";

            using (SqliteConnection conn = new SqliteConnection(strConn))
            {
                SQLitePCL.Batteries_V2.Init();

                var atualizou = conn.Execute(consultaSQL, new
                {
                    TipoLoja = itens.TipoLoja ?? string.Empty,
                    Thema = itens.Thema ?? string.Empty,
                    nome_loja = itens.nome_loja ?? string.Empty
                });
            }
        }

        /// <summary>
        /// Leaves ProdutosCategorias untouched; AjustaRelacionamento rebuilds it from Produtos.
        /// </summary>
        public void ApagaProdutosSinc()
        {
            string consultaSQL = "delete from Produtos ";

            string strConn = ConnectionStringDev;

            if (!Debugger.IsAttached)
            {
                strConn = ConnectionString;
            }

            using (SqliteConnection conn = new SqliteConnection(strConn))
            {
                SQLitePCL.Batteries_V2.Init();

                var atualizou = conn.Execute(consultaSQL);
            }
        }

        /// <summary>
        /// Deletes all Categorias rows, then inserts one row per item, each on its own connection.
        /// An empty list leaves the table empty; a null list throws at the loop after the delete
        /// has already run.
        /// </summary>
        public void InsereMenus(List<MenusSQL> Itens)
        {
            string consultaSQL = "delete from Categorias ";

            string strConn = ConnectionStringDev;

            if (!Debugger.IsAttached)
            {
                strConn = ConnectionString;
            }

            using (SqliteConnection conn = new SqliteConnection(strConn))
            {
                SQLitePCL.Batteries_V2.Init();

                var atualizou = conn.Execute(consultaSQL);
            }

            foreach (MenusSQL i in Itens)
            {
                consultaSQL = "insert into Categorias ";
                consultaSQL += " (Nome, ID_Externo, Imagem) ";
                consultaSQL += " values ";
                // ID_Externo is concatenated; Nome and Imagem are parameters, with null stored as
                // empty. Duplicate ID_Externo values are inserted as given.
                consultaSQL = consultaSQL + " (@Nome, " + i.ID_Externo.ToString() + ", @Imagem) ";

                using (SqliteConnection conn = new SqliteConnection(strConn))
                {
                    SQLitePCL.Batteries_V2.Init();

                    var atualizou = conn.Execute(consultaSQL, new
                    {
                        Nome = i.Nome ?? string.Empty,
                        Imagem = i.Imagem ?? string.Empty
                    });
                }
            }
        }

        /// <summary>
        /// Deletes all ProdutosCategorias rows, then inserts one per Produtos row. It reads only ID
        /// and IdMenuExterno and finds the category whose ID_Externo equals IdMenuExterno.
        /// </summary>
        public void AjustaRelacionamento()
        {
            string consultaSQL = " delete from ProdutosCategorias  ";

            string strConn = ConnectionStringDev;

            if (!Debugger.IsAttached)
            {
                strConn = ConnectionString;
            }

            using (SqliteConnection conn = new SqliteConnection(strConn))
            {
                SQLitePCL.Batteries_V2.Init();

                var atualizou = conn.Execute(consultaSQL);
            }

            consultaSQL = "select ID, IdMenuExterno from Produtos  ";

            var produtos = new List<ProdutosSQL>();

            using (SqliteConnection conn = new SqliteConnection(strConn))
            {
                SQLitePCL.Batteries_V2.Init();

                produtos = conn.Query<ProdutosSQL>(consultaSQL).ToList();
            }

            foreach (var p in produtos)
            {
                consultaSQL = "insert into ProdutosCategorias ";
                consultaSQL += " (ID_Produto, ID_Categoria) ";
                consultaSQL += " Values ";
                // For product 7 with IdMenuExterno 3, and a category with ID_Externo 3 and ID 2,
                // this inserts (7, 2). Without a match the subquery yields NULL; with several
                // matches, SQLite takes the first row it finds.
                consultaSQL = consultaSQL + " (" + p.ID.ToString() + ", (select ID from Categorias where ID_Externo = " + p.IdMenuExterno.ToString() +")) ";

                using (SqliteConnection conn = new SqliteConnection(strConn))
                {
                    SQLitePCL.Batteries_V2.Init();

                    conn.Execute(consultaSQL);
                }
            }
        }

        /// <summary>
        /// Deletes all Usuarios rows, then inserts one row per item. An empty list leaves no user
        /// for UsuarioDAO.Login to find, and a null list throws after the delete.
        /// </summary>
        public void InsereUsuarios(List<UsuariosSQL> Itens)
        {
            string consultaSQL = " delete from Usuarios  ";

            string strConn = ConnectionStringDev;

            if (!Debugger.IsAttached)
            {
                strConn = ConnectionString;
            }

            using (SqliteConnection conn = new SqliteConnection(strConn))
            {
                SQLitePCL.Batteries_V2.Init();
                
                conn.Execute(consultaSQL);
            }

            foreach (var i in Itens)
            {
                consultaSQL = " insert into Usuarios  ";
                consultaSQL += " (Nome, Login, Senha, IdRemoto)  ";
                consultaSQL += " values  ";
                // IdRemoto is concatenated; Nome, login and senha are parameters, with null stored
                // as empty, and senha is kept exactly as received.
                consultaSQL = consultaSQL + " (@Nome, @login, @senha, " + i.IdRemoto.ToString() + ")  ";

                using (SqliteConnection conn = new SqliteConnection(strConn))
                {
                    SQLitePCL.Batteries_V2.Init();

                    conn.Execute(consultaSQL, new
                    {
                        Nome = i.Nome ?? string.Empty,
                        login = i.login ?? string.Empty,
                        senha = i.senha ?? string.Empty
                    });
                }
            }
        }

        public void ConfirmaSincronismo(string Ids)
        {
            string consultaSQL = " update Pedido set Sincronizado = 1 ";
            consultaSQL = consultaSQL + " where ID in @Ids ";

            // Empty entries are dropped and the rest trimmed, so "3, 5,,8" gives [3, 5, 8] and
            // null gives an empty list. An entry of only spaces, or of non-digits, makes
            // long.Parse throw before any update.
            var listaIds = (Ids ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(id => long.Parse(id.Trim())).ToList();

            string strConn = ConnectionStringDev;

            if (!Debugger.IsAttached)
            {
                strConn = ConnectionString;
            }

            using (SqliteConnection conn = new SqliteConnection(strConn))
            {
                SQLitePCL.Batteries_V2.Init();

                // Dapper expands "in @Ids" into one parameter per element; an empty list becomes a
                // condition that matches no row, so nothing changes.
                var atualizou = conn.Execute(consultaSQL, new { Ids = listaIds });
            }
        }

        /// <summary>
        /// Uses the same parsing and expansion as ConfirmaSincronismo, applied to Caixa: "4,6" sets
        /// Sincronizado = 1 on Caixa rows 4 and 6.
        /// </summary>
        public void ConfirmaSincronismoCaixas(string Ids)
        {
            string consultaSQL = " update Caixa set Sincronizado = 1 ";
            consultaSQL = consultaSQL + " where ID in @Ids ";

            var listaIds = (Ids ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(id => long.Parse(id.Trim())).ToList();

            string strConn = ConnectionStringDev;

            if (!Debugger.IsAttached)
            {
                strConn = ConnectionString;
            }

            using (SqliteConnection conn = new SqliteConnection(strConn))
            {
                SQLitePCL.Batteries_V2.Init();

                var atualizou = conn.Execute(consultaSQL, new { Ids = listaIds });
            }
        }
    }
}
