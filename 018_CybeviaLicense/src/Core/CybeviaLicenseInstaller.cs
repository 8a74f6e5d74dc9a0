using Cybevia.License.Data;
using Cybevia.License.Enums;
using System;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace Cybevia.License.Core
{
    /// <summary>
    /// Registers product installations. The HttpClient is created on first use and kept until
    /// Dispose.
    /// </summary>
    public class CybeviaLicenseInstaller : IDisposable
    {
        private System.Net.Http.HttpClient? _httpClient = null;

        /// <summary>
        /// Url base das requisições para o servidor de controle de licenças.
        /// </summary>
        public string BaseUrl { get; set; } = "https://license-api.example/";

        /// <summary>
        /// Endpoint para requisição de registro de instalação do produto.
        /// </summary>
        public string EndpointInstall { get; set; } = "liberacao/registrar-instancia";

        public CybeviaLicenseInstaller()
        {

        }

        public CybeviaLicenseInstaller(string baseUrl)
        {
            this.BaseUrl = baseUrl;
        }

        /// <summary>
        /// Efetua a solicitação para registro da instalação para uso da aplicação.
        /// </summary>
        /// <param name="request">Dados a serem utilizados para efetuar o registro.</param>
        public async Task<RegisterInstanceResponse> RegisterInstance(RegisterInstanceRequest request)
        {
            // BaseUrl is read only when the client is built, so changing it later has no effect
            // until Dispose clears the client.
            if (this._httpClient is null)
                this._httpClient = new System.Net.Http.HttpClient() { BaseAddress = new Uri(this.BaseUrl) };

            if (request is null)
                throw new ApplicationException("Os dados da solicitação não foram informados.");

            var content = new System.Net.Http.StringContent(JsonSerializer.Serialize(request), Encoding.UTF8, "application/json");

            var response = await _httpClient.PostAsync(this.EndpointInstall, content);
            string responseContent = await response.Content.ReadAsStringAsync();

            // The body is read before the status check so the exception text can include the
            // server reply. Transport failures surface as HttpClient exceptions.
            if (!response.IsSuccessStatusCode)
                throw new ApplicationException("Erro ao enviar a requisição: " + response.ReasonPhrase + " - " + responseContent);

            // Returns null if the body is the JSON literal null.
            return JsonSerializer.Deserialize<RegisterInstanceResponse>(responseContent);
        }

        public void Dispose()
        {
            // Clearing the field lets a later RegisterInstance call build a new client.
            this._httpClient?.Dispose();
            this._httpClient = null;
        }
    }
}
