/*
 * Performs an online license check. Check runs CheckInternal on a thread-pool task. CheckInternal
 * posts request and machine data as JSON to the check endpoint, deserializes the reply, and raises
 * OnLicensed or OnLocked according to its Licensed flag, or OnError on HTTP failure or exception.
 * Before either of those two events is raised, the generated RequestId is posted to the notify
 * endpoint. The HttpClient is created lazily from BaseUrl. A completed check or a caught exception
 * ends in Dispose, which releases the client and clears all three events.
 */
using Cybevia.License.Data;
using Cybevia.License.Enums;
using System;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace Cybevia.License.Checker
{
    public class LicenseChecker : IDisposable
    {
        /// <summary>
        /// Raised when the response has Licensed set, after the notify call has finished.
        /// </summary>
        public delegate void OnLicensedHandler(LicenseCheckerResponse response);
        public event OnLicensedHandler OnLicensed;

        /// <summary>
        /// Raised when the server answers with Licensed false, with the same deserialized response.
        /// </summary>
        public delegate void OnLockedHandler(LicenseCheckerResponse response);
        public event OnLockedHandler OnLocked;

        /// <summary>
        /// Receives either an HTTP status text or the text built by GetExceptionMessage.
        /// </summary>
        public delegate void OnErrorHandler(string error);
        public event OnErrorHandler OnError;

        /// <summary>
        /// Guards Dispose(bool) so cleanup runs only once.
        /// </summary>
        private bool disposed = false;
        /// <summary>
        /// Created on the first check rather than in a constructor, so BaseUrl may change until
        /// then; later changes to BaseUrl have no effect on an existing client.
        /// </summary>
        private System.Net.Http.HttpClient _httpClient = null;
        /// <summary>
        /// Url base das requisições para o servidor de controle de licenças.
        /// </summary>
        public string BaseUrl { get; set; } = "https://license-api.example/";
        /// <summary>
        /// Endpoint para requisição de checagem de número de licença.
        /// </summary>
        public string EndpointCheck { get; set; } = "liberacao/check";


        /// <summary>
        /// Endpoint para requisição de confirmação de tarefa.
        /// </summary>
        public string EndpointNotify { get; set; } = "liberacao/notify";

        public LicenseChecker()
        {

        }

        /// <summary>
        /// Inicializa o objeto com base url informada.
        /// </summary>
        /// <param name="baseUrl">Url base para requisição ex.: https://controle-licencas.example/</param>
        public LicenseChecker(string baseUrl)
        {
            this.BaseUrl = baseUrl;
        }

        /// <summary>
        /// Reads only one level of inner exception. For example, outer "A" with inner "B" gives A,
        /// a blank line, "Detalhe: ", then B.
        /// </summary>
        private string GetExceptionMessage(Exception ex)
        {
            var error = new StringBuilder();
            error.AppendLine(ex.Message);

            if (ex.InnerException != null)
            {
                error.AppendLine();
                error.AppendLine("Detalhe: ");
                error.Append(ex.InnerException.Message);
            }

            return error.ToString();
        }

        /// <summary>
        /// Any exception here is discarded and the status is not read, so a notify failure never
        /// changes which event follows.
        /// </summary>
        private async Task NotifyOperation(string requestId)
        {
            try
            {
                var notifyData = new
                {
                    ID = requestId
                };

                var jsonNotify = new StringContent(JsonSerializer.Serialize(notifyData), Encoding.UTF8, "application/json");
                await _httpClient.PostAsync(this.EndpointNotify, jsonNotify);

            }
            catch { }
        }

        private async Task CheckInternal(LicenseCheckerRequest request)
        {
            try
            {
                if (this._httpClient is null)
                    this._httpClient = new System.Net.Http.HttpClient() { BaseAddress = new Uri(this.BaseUrl) };

                // The machine identifier is built from the machine name and OS version.
                var deviceId = new DeviceId.DeviceIdBuilder().AddMachineName().AddOsVersion().ToString();

                // No naming policy is passed when serializing, so these property names become the
                // JSON keys exactly as written.
                var data = new
                {
                    IDProduto = request.ProductCode,
                    CpfCnpj = request.Document,
                    IDUtilizacao = "USAGE_ID_PLACEHOLDER",
                    MaquinaNome = Environment.MachineName,
                    MaquinaID = deviceId,
                    MaquinaTipo = "DESKTOP",
                    OSVersao = Environment.OSVersion.Platform.ToString(),
                    OSBits = Environment.OSVersion.Version.ToString(),
                    VersaoCliente = request.ClientVersion,
                    VersaoBase = request.DatabaseVersion,
                    RequestId = Guid.NewGuid().ToString()
                };

                var json = new StringContent(JsonSerializer.Serialize(data), Encoding.UTF8, "application/json");

                // The relative endpoint is resolved against BaseAddress, so BaseUrl needs a
                // trailing slash or its last path segment is replaced.
                var response = await _httpClient.PostAsync(this.EndpointCheck, json);
                // This path raises OnError and returns without calling Dispose.
                if (!response.IsSuccessStatusCode)
                {
                    OnError?.Invoke($"HTTP error: {response.StatusCode} - {response.ReasonPhrase}");
                    return;
                }

                var responseContent = await response.Content.ReadAsStringAsync();
                // The camelCase policy matches keys such as "licensed" and "expireDate". A literal
                // null body leaves licenseResponse null, so the next line throws into the catch.
                var licenseResponse = JsonSerializer.Deserialize<LicenseCheckerResponse>(responseContent, new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase });

                if (licenseResponse.Licensed)
                {
                    await NotifyOperation(data.RequestId);
                    OnLicensed?.Invoke(licenseResponse);
                }
                else
                {
                    await NotifyOperation(data.RequestId);
                    OnLocked?.Invoke(licenseResponse);
                }
                // Subscribers are cleared here, so handlers must be attached before Check is
                // called.
                this.Dispose();
            }
            catch (Exception e)
            {
                OnError?.Invoke(GetExceptionMessage(e));
                this.Dispose();
            }
        }

        public Task Check(LicenseCheckerRequest request)
        {
            // Task.Run unwraps the inner task, so awaiting Check waits for the request, the notify
            // call and the event handlers.
            return Task.Run(() => { return CheckInternal(request); });
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Only a true disposing argument releases the client and clears the events; both paths
        /// mark the instance disposed.
        /// </summary>
        public virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    this._httpClient?.Dispose();
                    this.OnLicensed = null;
                    this.OnLocked = null;
                    this.OnError = null;
                }
                this.disposed = true;
            }
        }
    }
}
