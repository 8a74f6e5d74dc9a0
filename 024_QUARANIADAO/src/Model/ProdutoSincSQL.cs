/*
 * Rows from ListarProdutosPendentes: the product's IdExterno with the item's Qtd and Valor.
 */
namespace QUARANIA.DAO.Model
{
    public class ProdutoSincSQL
    {
        public int IdExterno { get; set; }
        public int Qtd { get; set; }
        public string Valor { get; set; }
    }
}
