/*
 * Link row that AjustaRelacionamento rebuilds: one ID_Produto paired with one ID_Categoria.
 */
namespace QUARANIA.DAO.Model.Tabelas
{
    public class ProdutosCategorias
    {
        public int ID { get; set; }
        public int ID_Produto { get; set; }
        public int ID_Categoria { get; set; }
    }
}
