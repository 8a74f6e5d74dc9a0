/*
 * Input for InsereUsuarios, and both the input and the result of UsuarioDAO.Login.
 */
namespace QUARANIA.DAO.Model
{
    public class UsuariosSQL
    {
        public int IdRemoto { get; set; }
        public string Nome { get; set; }
        public string login { get; set; }
        public string senha { get; set; }
        public int ID { get; set; }

    }
}
