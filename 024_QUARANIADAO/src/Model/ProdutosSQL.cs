/*
 * Product property bag with both a decimal Preco and a text valor. AjustaRelacionamento reads only
 * ID and IdMenuExterno into it, so every other property keeps its default there.
 */
namespace QUARANIA.DAO.Model
{
    public class ProdutosSQL
    {
        public int ID { get; set; }
        public string Nome { get; set; }
        public decimal Preco { get; set; }
        public string valor { get; set; }
        public string Imagem { get; set; }
        public int IDMenu { get; set; }
        public int Qtd { get; set; }
        public int IdExterno { get; set; }
        public int IdMenuExterno { get; set; }
        public string NCM { get; set; }
        public string Aliquota { get; set; }
        public string barcode { get; set; }
        public int estoque { get; set; }
        public string imagem_b64 { get; set; }
    }
}
