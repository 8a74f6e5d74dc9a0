/*
 * Mirrors a Pagamentos row; ListaPagamentosPendentes joins it to Pedido_Pagamento and reads its
 * Id_Externo.
 */
namespace QUARANIA.DAO.Model.Tabelas
{
    public class Pagamentos
    {
        public int ID { get; set; }
        public string Nome { get; set; }
        public string Imagem { get; set; }
        public int Id_Externo { get; set; }
        public int Ignora { get; set; }
        public int GeraTroco { get; set; }
        public int TipoPagamento { get; set; }
    }
}
