/*
 * Mirrors a Produtos row. Here Preco and estoque are text, while ProdutosSQL holds Preco as a
 * decimal and estoque as an int. ApagaProdutosSinc empties this table.
 */
namespace QUARANIA.DAO.Model.Tabelas
{
    public class Produtos
    {
        public int ID { get; set; }
        public string Nome { get; set; }
        public string Preco { get; set; }
        public int IdExterno { get; set; }
        public int IdMenuExterno { get; set; }
        public int QtdEstoque { get; set; }
        public string NCM { get; set; }
        public string Aliquota { get; set; }
        public string barcode { get; set; }
        public string estoque { get; set; }
        public string imagem_b64 { get; set; }
    }
}
