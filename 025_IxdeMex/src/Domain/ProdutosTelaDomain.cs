/*
 * Carries one order line as settable properties with no behaviour of its own: texts, integer sizes
 * and locations, quantity and prices, and the IdExterno, NCM and Aliquota fields.
 */
namespace Wl.Domain
{
    /// <summary>
    /// An order line as handed to the fiscal coupon (ProdutosTela.ToSat).
    /// </summary>
    public class ProdutosTelaDomain
    {
        public int ID { get; set; }
        public string TAG { get; set; }
        public string TEXT { get; set; }
        public int WIDTH { get; set; }
        public int HEIGHT { get; set; }
        public int LOCATION { get; set; }
        public string NAME { get; set; }
        public int LbWidth { get; set; }
        public string LbName { get; set; }
        public string LbTag { get; set; }
        public string LbText { get; set; }
        /// <summary>
        /// Prices and Valor are decimal, so a price times the integer qtd gives an exact money
        /// amount.
        /// </summary>
        public decimal LbPreco { get; set; }
        public string LbProduto { get; set; }
        public string DsProduto { get; set; }
        public int qtd { get; set; }
        public decimal Valor { get; set; }
        public string IdExterno { get; set; }
        public string NCM { get; set; }
        public string Aliquota { get; set; }
    }
}
