/*
 * Mirrors a Pedido row; the pending query selects rows where Sincronizado is 0, and the confirm
 * methods set it to 1.
 */
namespace QUARANIA.DAO.Model.Tabelas
{
    public class Pedido
    {
        public int ID { get; set; }
        public int Status { get; set; }
        public string DataHora { get; set; }
        public int Sincronizado { get; set; }
        public int IdUsuario { get; set; }
        public string XmlNota { get; set; }
    }
}
