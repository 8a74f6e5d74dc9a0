/*
 * Reads and inserts products. ListarProdutos joins Produtos to Categorias through
 * ProdutosCategorias, optionally filtered by one category. CapturaProduto fetches one product by
 * ID. InsereProduto adds products from a list together with their external product and menu IDs.
 */
using Dapper;
using Microsoft.Data.Sqlite;
using SQLitePCL;
using System.Collections.Generic;
using System.Linq;
using QUARANIA.DAO.Model;

namespace QUARANIA.DAO
{
    public class ProdutosDAO
    {
        /// <summary>
        /// Connection DEV / Produção
        /// </summary>
        public string ConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings["conexao"].ToString();
        public string ConnectionStringDev = System.Configuration.ConfigurationManager.ConnectionStrings["conexaoDev"].ToString();


        public List<ProdutosSQL> ListarProdutos(ProdutosSQL itens)
        {
            var query = "   select Produtos.ID as ID,                    ";
            query += "         Produtos.Nome as Nome,                   ";
            query += "         Preco,                                   ";
            query += "         ID_Categoria,                            ";
            // imagem_b64 is aliased to Imagem so Dapper maps it onto the Imagem property;
            // InsereProduto writes the same column from Imagem.
            query += "         Produtos.imagem_b64 as Imagem            ";
            query += "      from Produtos                               ";
            // The inner joins keep only products that have a category link; with no filter, a
            // product in two categories is returned twice.
            query += "  inner join ProdutosCategorias on                ";
            query += "  Produtos.ID = ProdutosCategorias.ID_Produto     ";
            query += "  inner join Categorias on                        ";
            query += "  Categorias.ID = ProdutosCategorias.ID_Categoria ";
            query += "  where 1 = 1                                     ";

            // An IDMenu of 0 or less lists products from every category. The parameter is always
            // passed, but the SQL uses it only when this condition is appended.
            if (itens.IDMenu > 0)
            {
                query += "  and Categorias.ID = @IDMenu";
            }

            var con_st = ConnectionStringDev;
            if (!System.Diagnostics.Debugger.IsAttached)
            {
                con_st = ConnectionString;
            }

            using (var conexao = new SqliteConnection(con_st))
            {
                Batteries_V2.Init();
                var Produtos = conexao.Query<ProdutosSQL>(query, new { itens.IDMenu });
                return Produtos.ToList();
            }
        }

        public ProdutosSQL CapturaProduto(int ID)
        {
            var query = "   select ID,                              ";
            query += "         Nome,                                ";
            query += "         Preco                                ";
            query += "      from Produtos                           ";
            query += "    where 1=1                                 ";
            // With an ID of 0 or less there is no filter, so the first product SQLite returns
            // comes back, with no ORDER BY to fix which one. An unknown positive ID gives null.
            if (ID > 0)
            {
                query += "  and ID = @ID";
            }

            var con_st = ConnectionStringDev;
            if (!System.Diagnostics.Debugger.IsAttached)
            {
                con_st = ConnectionString;
            }

            using (var conexao = new SqliteConnection(con_st))
            {
                Batteries_V2.Init();
                var Produto = conexao.Query<ProdutosSQL>(query, new { ID });
                return Produto.FirstOrDefault();
            }
        }

        public void InsereProduto(List<ProdutosSQL> Itens)
        {
            // Each product is inserted on its own connection with no transaction, so an error
            // stops the loop and keeps the products already written.
            foreach (var i in Itens)
            {
                var query = "   insert into Produtos                                                        ";
                query += "      (Nome, Preco, imagem_b64, IdExterno, IdMenuExterno)                         ";
                query += "         values                                                                   ";
                query += "      (@Nome, @Preco, @Imagem, @IdExterno, @IdMenuExterno)  ";


                var con_st = ConnectionStringDev;
                if (!System.Diagnostics.Debugger.IsAttached)
                {
                    con_st = ConnectionString;
                }



                using (var conexao = new SqliteConnection(con_st))
                {
                    Batteries_V2.Init();
                    // Preco is stored as culture-formatted text. No ProdutosCategorias link is
                    // written here: AjustaRelacionamento builds it from IdMenuExterno, and until
                    // then ListarProdutos skips these products.
                    var result = conexao.Execute(query, new { i.Nome, Preco = i.Preco.ToString(), i.Imagem, i.IdExterno, i.IdMenuExterno });
                }
            }
        }
    }
}
