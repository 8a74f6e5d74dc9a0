namespace IxdeMex.Models.EnviosSmart
{
    /// <summary>
    /// A stock movement for the back office.
    /// </summary>
    public class ModelEnvioEstoqueSmart
    {
        public Produtos Produtos { get; set; }
    }

    public class Produtos
    {
        public int idProduto { get; set; }
        public int qtdMovimentada { get; set; }
        public int idUsuario { get; set; }
        public string justificativa { get; set; }
    }
}
