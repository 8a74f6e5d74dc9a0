/*
 * Property bag for an order item in synchronisation; the amount in Valor is kept as text, while
 * DataHora is a DateTime.
 */
using System;

namespace QUARANIA.DAO.Model
{
    public class ItensPedidoSincSQL
    {
        public int IDExterno { get; set; }
        public int QTD { get; set; }
        public string Valor { get; set; }

        public int status { get; set; }
        public DateTime DataHora { get; set; }
        public int IDPedido { get; set; }

        public int ProdutoItemSincronizado { get; set; }
    }
}
