/*
 * Property bag with the fields of Tabelas.Caixa except Sincronizado, plus UsuarioAbertura and
 * UsuarioFechamento text fields; amounts and date-times are held as strings.
 */
namespace QUARANIA.DAO.Model
{
    public class CaixaSQL
    {
        public int ID { get; set; }
        public string VlCaixaAbertura { get; set; }
        public string DataHoraAbertura { get; set; }
        public int IdUsuarioAbertura { get; set; }
        public string VlCaixaFechamento { get; set; }
        public string DataHoraFechamento { get; set; }
        public int IdUsuarioFechamento { get; set; }
        public string UsuarioAbertura { get; set; }
        public string UsuarioFechamento { get; set; }
    }
}
