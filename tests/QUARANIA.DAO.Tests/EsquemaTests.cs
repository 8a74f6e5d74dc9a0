using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dapper;
using QUARANIA.DAO.Model.Tabelas;
using Xunit;

namespace QUARANIA.DAO.Tests
{
    public class EsquemaTests : Banco
    {
        public EsquemaTests() : base(criaEsquema: false) { }

        private Dictionary<string, string> Colunas(string tabela)
        {
            // Maps each column name to its declared type, e.g. ID to INTEGER.
            using (var c = Abre())
                return c.Query<(long cid, string name, string type)>("select cid, name, type from pragma_table_info(@t)", new { t = tabela })
                        .ToDictionary(x => x.name, x => x.type);
        }

        [Fact]
        public void Checagem_cria_todas_as_tabelas_num_arquivo_vazio()
        {
            Assert.False(File.Exists(Arquivo));
            CriaEsquema();

            foreach (var t in Tabelas)
            {
                var colunas = Colunas(t.Name);
                // Column names must match the class's public property names exactly, compared
                // after sorting.
                Assert.Equal(t.GetProperties().Select(p => p.Name).OrderBy(n => n), colunas.Keys.OrderBy(n => n));
            }
            // Only Int32 becomes INTEGER; strings (prices, dates) are TEXT.
            var produtos = Colunas("Produtos");
            Assert.Equal("INTEGER", produtos["ID"]);
            Assert.Equal("INTEGER", produtos["QtdEstoque"]);
            Assert.Equal("TEXT", produtos["Preco"]);
            Assert.Equal("TEXT", produtos["imagem_b64"]);
        }

        [Fact]
        public void Checagem_completa_tabela_antiga_sem_perder_linhas_e_repetida_nada_muda()
        {
            // A Caixa table with only two columns and one row stands in for a table that lacks
            // most of its columns.
            Executa("create table Caixa (ID INTEGER PRIMARY KEY AUTOINCREMENT, VlCaixaAbertura TEXT)");
            Executa("insert into Caixa (VlCaixaAbertura) values ('100')");

            new AtualizacoesBDDAO<Caixa>().Checagem(new Caixa());
            // The second call must add nothing: the column count equals the property count and the
            // single row remains.
            new AtualizacoesBDDAO<Caixa>().Checagem(new Caixa());

            Assert.Equal(typeof(Caixa).GetProperties().Length, Colunas("Caixa").Count);
            Assert.Equal("100", Valor<string>("select VlCaixaAbertura from Caixa"));
            Assert.Equal(1, Valor<int>("select count(*) from Caixa"));

            // A missing column whose name holds ID is added too.
            Executa("create table Pedido_Pagamento (ID INTEGER PRIMARY KEY AUTOINCREMENT, ID_Pedido INTEGER, VlTotal TEXT, Sincronizado INTEGER)");
            // The table starts with four columns and no ID_Pagamento.
            new AtualizacoesBDDAO<Pedido_Pagamento>().Checagem(new Pedido_Pagamento());
            Assert.Contains("ID_Pagamento", Colunas("Pedido_Pagamento").Keys);
        }
    }
}
