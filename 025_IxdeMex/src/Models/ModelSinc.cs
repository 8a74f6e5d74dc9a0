using System;
using System.Collections.Generic;
using QUARANIA.DAO.Model;

namespace IxdeMex.Models
{
    /// <summary>
    /// One order as sent to the back office (SendDadosPDVOffPedidos).
    /// </summary>
    public class ModelSinc
    {
        public int ID { get; set; }
        public DateTime DataHora { get; set; }
        public int IdUsuario { get; set; }
        public List<ProdutoSincSQL> Produtos { get; set; }
        public List<PagamentoSincSQL> Pagamentos { get; set; }
    }

    /// <summary>
    /// The back office's list of the orders it took (GetDadosPDVOffPedidos).
    /// </summary>
    public class ModelRecebimentoIds
    {
        public List<PedidoRecebido> Pedidos { get; set; }
    }

    public class PedidoRecebido
    {
        public int IDPedido { get; set; }
    }

    /// <summary>
    /// The back office's answer about the tills (GetDadosPDVOffCaixa): the tills it has.
    /// </summary>
    public class Sincronismo
    {
        public List<CaixaRecebido> Caixas { get; set; }
    }

    public class CaixaRecebido
    {
        public int IDCaixa { get; set; }
    }
}
