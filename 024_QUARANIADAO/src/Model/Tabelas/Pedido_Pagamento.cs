/*
 * Mirrors a Pedido_Pagamento row; ListaPagamentosPendentes reads the rows where Sincronizado is 0,
 * filtered by ID_Pedido when one is given.
 */
namespace QUARANIA.DAO.Model.Tabelas
{
    public class Pedido_Pagamento
    {
        public int ID { get; set; }
        public int ID_Pedido { get; set; }
        public int ID_Pagamento { get; set; }
        public string VlTotal { get; set; }
        public int Sincronizado { get; set; }
    }
}
