/*
 * Input for InsereAjustesIniciais; its Thema value is stored in the TemaBase64 column of Ajustes.
 */
namespace QUARANIA.DAO.Model
{
    public class AjustesIniciaisSQL
    {
        public string TipoLoja { get; set; }
        public string Thema { get; set; }
        public int FontProdutos { get; set; }
        public int FontPagamento { get; set; }
        public string nome_loja { get; set; }
    }
}
