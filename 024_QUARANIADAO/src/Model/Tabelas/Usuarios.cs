/*
 * Mirrors a Usuarios row; IdRemoto is text here but an int in UsuariosSQL.
 */
namespace QUARANIA.DAO.Model.Tabelas
{
    public class Usuarios
    {
        public int ID { get; set; }
        public string Nome { get; set; }
        public string Login { get; set; }
        public string Senha { get; set; }
        public string IdRemoto { get; set; }
    }
}
