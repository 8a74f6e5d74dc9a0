using System.Configuration;
using System.Net.Http;
using System.Text;

namespace QUARANIA.CrossCutting
{
    /// <summary>
    /// Posts data to the back office, in the form of Ajustes.EnviaPost, and waits for the answer.
    /// </summary>
    public class Envios
    {
        private static readonly HttpClient client = new HttpClient();

        public void EnviaPost(string JsonSaida, int IDPedido, string Metodo)
        {
            string Chave = ConfigurationManager.AppSettings["ChaveUrl"];
            string IDLoja = ConfigurationManager.AppSettings["IdLoja"];
            string Url = ConfigurationManager.AppSettings["Url"];
            HttpResponseMessage result = client.PostAsync(Url + "/api_exemplo.php?metodo=" + Metodo + "&api_key=" + Chave + "&id_loja=" + IDLoja, new StringContent(JsonSaida, Encoding.UTF8, "application/json")).Result;
        }
    }
}
