/*
 * Lists payment types and records sales. InserePedidoCompleto writes an order header to Pedido and
 * reads back its ID. It then adds one Pedido_Pagamento row per payment and one Pedido_Item row per
 * product, all flagged Sincronizado = 0. These are the rows CaixaDAO.SomaFechamento counts and
 * sums between a session's opening and closing. InsereFechamento stores closing amounts per
 * payment type in Fechamento.
 */
using Dapper;
using Microsoft.Data.Sqlite;
using SQLitePCL;
using System.Collections.Generic;
using System.Linq;
using QUARANIA.DAO.Model;

namespace QUARANIA.DAO
{
    public class PagamentoDAO
    {
        /// <summary>
        /// Connection DEV / Produção
        /// </summary>
        public string ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings["conexao"].ToString();
        public string ConnectionStringDev = System.Configuration.ConfigurationManager.ConnectionStrings["conexaoDev"].ToString();

        public List<PagamentosSQL> ListarPagamentos(PagamentosSQL itens)
        {
            var query = "   select ID,                              ";
            query += "           Nome,                              ";
            query += "           ID_Externo,                        ";
            query += "           Imagem,                            ";
            query += "           TipoPagamento                      ";
            query += "      from Pagamentos                         ";
            // where 1 = 1 adds no filter, so every payment type is returned.
            query += "  where 1 = 1                                 ";


            var con_st = ConnectionStringDev;
            if (!System.Diagnostics.Debugger.IsAttached)
            {
                con_st = ConnectionString;
            }

            using (var conexao = new SqliteConnection(con_st))
            {
                Batteries_V2.Init();
                var Pagamentos = conexao.Query<PagamentosSQL>(query);
                return Pagamentos.ToList();
            }
        }

        public void InserePedidoCompleto(List<PagamentosSQL> ItensPGTO, List<ProdutosSQL> ItensProd, int IdUsuario, string xml = null)
        {
            var query = "   insert into Pedido                                     ";
            query += "      (Status, DataHora, Sincronizado, IdUsuario, XmlNota)   ";
            query += "           Values                                            ";
            // Status starts at 0. DataHora uses the same local-time text format as the till times,
            // which lets SomaFechamento compare them with BETWEEN.
            query += "      (0, (datetime('now','localtime')), 0, @IdUsuario, @XmlNota)";

            int PedidoID;
            var con_st = ConnectionStringDev;

            if (!System.Diagnostics.Debugger.IsAttached)
            {
                con_st = ConnectionString;
            }

            using (var conexao = new SqliteConnection(con_st))
            {
                Batteries_V2.Init();
                // A null xml is stored as an empty string, so rows written here never have a NULL
                // XmlNota.
                var result = conexao.Execute(query, new { IdUsuario, XmlNota = xml ?? "" });
            }


            // The new order's ID is taken as the highest ID in Pedido, read on a fresh connection
            // after the insert because each step here opens its own connection.
            query = " select max(id) from Pedido ";
            using (var conexao = new SqliteConnection(con_st))
            {
                Batteries_V2.Init();
                PedidoID = conexao.Query<int>(query).FirstOrDefault();
            }


            foreach (var i in ItensPGTO)
            {

                query = " insert into Pedido_Pagamento       ";
                query += " (ID_Pedido, ID_Pagamento, VlTotal, Sincronizado) ";
                query += " values ";
                query += " (@ID_Pedido, @ID_Pagamento, @VlTotal, 0)";

                using (var conexao = new SqliteConnection(con_st))
                {
                    Batteries_V2.Init();
                    // ID is the payment type and Valor the amount paid with it. For example, a
                    // bill paid with 30 in cash and 20 by card gives two rows for the same order.
                    var result = conexao.Execute(query, new { ID_Pedido = PedidoID, ID_Pagamento = i.ID, VlTotal = i.Valor });
                    
                }

            }
            // Items, like payments, are inserted one per connection without a transaction, so a
            // failure partway leaves a partial order.
            foreach (var i in ItensProd)
            {

                query = " insert into Pedido_Item           ";
                query += " (ID_Produto, Valor, Qtd, ID_Pedido, Sincronizado) ";
                query += " values ";
                query += " (@ID_Produto, @Valor, @Qtd, @ID_Pedido, 0)";

                using (var conexao = new SqliteConnection(con_st))
                {
                    Batteries_V2.Init();
                    // Valor takes the product's Preco as text, the same form InsereProduto stores.
                    var result = conexao.Execute(query, new { ID_Produto = i.ID, Valor = i.Preco.ToString(), i.Qtd, ID_Pedido = PedidoID });
                    
                }

            }
        }

        public void InsereFechamento(List<FechamentoSQL> itens)
        {
            foreach (var i in itens)
            {
                var query = "   insert into Fechamento                  ";
                query += "        (IdPagamento, ValorPG, Data)          ";
                query += "           Values                             ";
                query += "         (@IdPagamento, @ValorPG,(datetime('now','localtime'))) ";

                var con_st = ConnectionStringDev;
                if (!System.Diagnostics.Debugger.IsAttached)
                {
                    con_st = ConnectionString;
                }

                using (var conexao = new SqliteConnection(con_st))
                {
                    Batteries_V2.Init();
                    // Each list item becomes one row, stamped with the local time at which it is
                    // written.
                    var result = conexao.Execute(query, new { i.IdPagamento, i.ValorPG });
                }
            }
        }

    }
}
