/*
 * Mirrors a Fechamento row, with ValorPG and Data both held as text.
 */
namespace QUARANIA.DAO.Model.Tabelas
{
    public class Fechamento
    {
        public int ID { get; set; }
        public int IdPagamento { get; set; }
        public string ValorPG { get; set; }
        public string Data { get; set; }
    }
}
