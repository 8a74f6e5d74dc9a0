/*
 * Mirrors a Categorias row; AjustaRelacionamento looks rows up by ID_Externo.
 */
namespace QUARANIA.DAO.Model.Tabelas
{
    public class Categorias
    {
        public int ID { get; set; }
        public string Nome { get; set; }
        public int ID_Externo { get; set; }
        public string Imagem { get; set; }
    }
}
