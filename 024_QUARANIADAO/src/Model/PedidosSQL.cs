/*
 * Rows from ListaPedidosPendentes; Dapper reads DataHora into a DateTime here.
 */
using System;

namespace QUARANIA.DAO.Model
{
    public class PedidosSQL
    {
        public int ID { get; set; }
        public DateTime DataHora { get; set; }
        public int IdUsuario { get; set; }
    }
}
