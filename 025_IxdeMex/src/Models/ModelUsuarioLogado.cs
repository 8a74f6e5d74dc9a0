namespace IxdeMex.Models
{
    /// <summary>
    /// The operator logged in at the point of sale.
    /// </summary>
    public class ModelUsuarioLogado
    {
        public string nome { get; set; }
        public int IdRemoto { get; set; }
        public bool FechamentoInserido { get; set; }
    }
}
