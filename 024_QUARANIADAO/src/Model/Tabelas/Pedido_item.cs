/*
 * Mirrors a Pedido_item row; ListarProdutosPendentes joins it to Produtos through ID_Produto and
 * keeps the rows where Sincronizado is 0.
 */
namespace QUARANIA.DAO.Model.Tabelas
{
    public class Pedido_item
    {
        public int ID { get; set; }
        public int ID_Produto { get; set; }
        public string Valor { get; set; }
        public int Qtd { get; set; }
        public int ID_Pedido { get; set; }
        public int Sincronizado { get; set; }

    }
}
