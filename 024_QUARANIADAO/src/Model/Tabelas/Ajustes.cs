/*
 * Mirrors the Ajustes row. InsereAjustesIniciais writes only TipoLoja, TemaBase64, nome_loja and
 * the two Font values, so it does not carry over the printer fields or MsgSat.
 */
namespace QUARANIA.DAO.Model.Tabelas
{
    public class Ajustes
    {
        public int ID { get; set; }
        public string TipoLoja { get; set; }
        public string TemaBase64 { get; set; }
        public int FontProdutos { get; set; }
        public int FontPagamento { get; set; }
        public string nome_loja { get; set; }
        public int ColunasImpressora { get; set; }
        public string Impressora { get; set; }
        public string MarcaImpressora { get; set; }
        public string Imprimir { get; set; }
        
        public string MsgSat { get; set; }
    }
}
