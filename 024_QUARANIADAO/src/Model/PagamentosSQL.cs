/*
 * Property bag that combines the fields of Tabelas.Pagamentos with Pedido_Pagamento's ID_Pedido
 * and VlTotal, plus a Valor field; all amounts are strings.
 */
namespace QUARANIA.DAO.Model
{
    public class PagamentosSQL
    {
        public int ID { get; set; }
        public string Nome { get; set; }
        public string Imagem { get; set; }
        public string Valor { get; set; }
        public int Id_Externo { get; set; }
        public int ID_Pedido { get; set; }
        public string VlTotal { get; set; }
        public int TipoPagamento { get; set; }
    }
}
