/*
 * Pairs an IdPagamento with its ValorPG amount, held as text.
 */
namespace QUARANIA.DAO.Model
{
    public class FechamentoSQL
    {
        public int IdPagamento { get; set; }
        public string ValorPG { get; set; }
    }
}
