/*
 * Holds an order count and a total value, both as strings.
 */
namespace QUARANIA.DAO.Model
{
    public class SomaFechamento
    {
        public string QtdPedidos { get; set; }
        public string ValorTotal { get; set; }
    }
}
