/*
 * Rows from ListaPagamentosPendentes: the payment's Id_Externo and Pedido_Pagamento's VlTotal as
 * text.
 */
namespace QUARANIA.DAO.Model
{
    public class PagamentoSincSQL
    {
        public int Id_Externo { get; set; }
        public string VlTotal { get; set; }
    }
}
