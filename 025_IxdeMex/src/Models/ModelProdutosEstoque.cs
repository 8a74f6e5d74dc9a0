using QUARANIA.DAO.Model.Tabelas;

namespace IxdeMex.Models
{
    /// <summary>
    /// A row of the stock-entry grid. EntradaEstoque reads the columns by position: 0 ID, 1 Nome,
    /// 3 IdExterno, 5 QtdEstoque, 6 QtdInserida, 7 Justificativa.
    /// </summary>
    public class ModelProdutosEstoque
    {
        public ModelProdutosEstoque(Produtos produto)
        {
            ID = produto.ID;
            Nome = produto.Nome;
            Preco = produto.Preco;
            IdExterno = produto.IdExterno;
            barcode = produto.barcode;
            QtdEstoque = produto.QtdEstoque;
        }

        public int ID { get; set; }
        public string Nome { get; set; }
        public string Preco { get; set; }
        public int IdExterno { get; set; }
        public string barcode { get; set; }
        public int QtdEstoque { get; set; }
        public int QtdInserida { get; set; }
        public string Justificativa { get; set; } = "";
    }
}
