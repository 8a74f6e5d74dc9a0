/*
 * Connects to a JSON-over-TCP broker and exposes its TEF module as a .NET API. Outgoing calls such
 * as payments, cancellations and PinPad reads go out through SendAsync, while server callbacks
 * arrive as BrokerMessage objects and are routed to private handlers that raise public events.
 * ConnectAsync must run first, since it creates the JsonTcpClient and registers the handlers;
 * Inicializar then sends the TefConfig built from the Modelo, PortaPinPad and company properties.
 * For callbacks that expect an answer, the handler raises the event synchronously, then sends back
 * the fields subscribers changed along with the message RequestId.
 */
using Cybevia.Framework.TCP.TEF.Data;
using Cybevia.Framework.TCP.TEF.Events;
using Cybevia.Framework.TCP.TEF.Enums;
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;

namespace Cybevia.Framework.TCP.TEF
{
    public class TefTcpClient
    {
        /// <summary>
        /// Module key used for every handler registration, every outgoing call and initialization.
        /// </summary>
        private const string MODULE = "TEF";
        private JsonTcpClient _client;
        /// <summary>
        /// Backing store for Modelo, PortaPinPad, EmpresaRazao and EmpresaCnpj; Inicializar passes
        /// this object to the server, so set those properties before calling it.
        /// </summary>
        private TefConfig _config = new TefConfig() { Modelo = 0 };

        /// <summary>
        /// Read only when ConnectAsync first creates the JsonTcpClient, as is Host.
        /// </summary>
        public int Port { get; set; } = 9820;
        /// <summary>
        /// Generates a new GUID on every read, so two reads never match; ConnectAsync reads it once
        /// per call.
        /// </summary>
        public string ClientId => Guid.NewGuid().ToString();
        /// <summary>
        /// Reports false until ConnectAsync has created the underlying client.
        /// </summary>
        public bool IsConnected => _client?.IsConnected ?? false;
        public string Host { get; set; }
        public bool Inicializado { get; private set; }
        public TefModelo Modelo
        {
            // Stored as an int in TefConfig, so the enum is cast in both directions.
            get => (TefModelo)_config.Modelo;
            set => _config.Modelo = (int)value;
        }
        public string PortaPinPad {
            get => _config.PortaPinPad;
            set => _config.PortaPinPad = value;
        }
        public string EmpresaRazao
        {
            get => _config.EmpresaRazao;
            set => _config.EmpresaRazao = value;
        }
        public string EmpresaCnpj
        {
            get => _config.EmpresaCnpj;
            set => _config.EmpresaCnpj = value;
        }

        public event EventHandler<QuandoExibirMensagemEventArgs> QuandoExibirMensagem;
        public event EventHandler<QuandoPerguntarMenuEventArgs> QuandoPerguntarMenu;
        public event EventHandler<QuandoPerguntarCampoEventArgs> QuandoPerguntarCampo;
        public event EventHandler<QuandoExibirQRCodeEventArgs> QuandoExibirQRCode;
        public event EventHandler<QuandoEsperarOperacaoEventArgs> QuandoEsperarOperacao;
        public event EventHandler<QuandoDetectarTransacaoPendenteEventArgs> QuandoDetectarTransacaoPendente;
        public event EventHandler<QuandoFinalizarOperacaoEventArgs> QuandoFinalizarOperacao;
        public event EventHandler<QuandoFinalizarTransacaoEventArgs> QuandoFinalizarTransacao;

        /// <summary>
        /// The JsonTcpClient is created only on the first call, so changing Host or Port afterwards
        /// has no effect on it. Handlers are registered before connecting so callbacks can be
        /// dispatched as soon as the connection is open.
        /// </summary>
        public async Task ConnectAsync()
        {
            if (_client == null)
            {
                _client = new JsonTcpClient(Host, Port);
            }

            RegistrarHandlers();
            await _client.ConnectAsync(ClientId);
        }

        /// <summary>
        /// Needs ConnectAsync first, because _client is null before it and this call would throw a
        /// NullReferenceException. Inicializado becomes true only after InitializeComponent
        /// completes, so it stays false if that call throws.
        /// </summary>
        public async Task Inicializar()
        {
            await _client.InitializeComponent(MODULE, _config);
            Inicializado = true;
        }

        /// <summary>
        /// Maps each server callback name, under the TEF module, to its handler; the string names
        /// must match what the server sends.
        /// </summary>
        private void RegistrarHandlers()
        {
            _client.RegisterHandler(MODULE, "QuandoExibirMensagem", QuandoExibirMensagemHandler);
            _client.RegisterHandler(MODULE, "QuandoPerguntarMenu", QuandoPerguntarMenuHandler);
            _client.RegisterHandler(MODULE, "QuandoPerguntarCampo", QuandoPerguntarCampoHandler);
            _client.RegisterHandler(MODULE, "QuandoExibirQRCode", QuandoExibirQRCodeHandler);
            _client.RegisterHandler(MODULE, "QuandoEsperarOperacao", QuandoEsperarOperacaoHandler);
            _client.RegisterHandler(MODULE, "QuandoFinalizarOperacao", QuandoFinalizarOperacaoHandler);
            _client.RegisterHandler(MODULE, "QuandoDetectarTransacaoPendente", QuandoDetectarTransacaoPendenteHandler);
            _client.RegisterHandler(MODULE, "QuandoFinalizarTransacao", QuandoFinalizarTransacaoHandler);
        }

        /// <summary>
        /// Notify-only handler: it deserializes the payload, raises the event and sends no reply. A
        /// JSON payload of null yields a null object here and ends in an ApplicationException,
        /// while malformed JSON makes Deserialize throw JsonException instead.
        /// </summary>
        private async Task QuandoExibirMensagemHandler(BrokerMessage message)
        {
            var e = JsonSerializer.Deserialize<QuandoExibirMensagemEventArgs>(message.Payload);
            if (e != null)
            {
                QuandoExibirMensagem?.Invoke(this, e);
            }
            else
            {
                throw new ApplicationException("Erro ao converter mensagem recebida.");
            }
        }

        private async Task QuandoExibirQRCodeHandler(BrokerMessage message)
        {
            var e = JsonSerializer.Deserialize<QuandoExibirQRCodeEventArgs>(message.Payload);
            if (e != null)
            {
                QuandoExibirQRCode?.Invoke(this, e);
            }
            else
            {
                throw new ApplicationException("Erro ao converter mensagem de QRCode recebida.");
            }
        }

        /// <summary>
        /// The event runs synchronously, so any change a subscriber makes to Cancelar is read right
        /// after it returns. With no subscriber, the reply simply echoes the Cancelar value from
        /// the payload.
        /// </summary>
        private async Task QuandoEsperarOperacaoHandler(BrokerMessage message)
        {
            var e = JsonSerializer.Deserialize<QuandoEsperarOperacaoEventArgs>(message.Payload);
            if (e != null)
            {
                QuandoEsperarOperacao?.Invoke(this, e);
                // RequestId ties this reply to the server request that raised the callback.
                var response = new
                {
                    RequestId = message.RequestId,
                    Cancelar = e.Cancelar
                };
                await _client.SendResponse(response);
            }
            else
            {
                throw new ApplicationException("Erro ao converter mensagem recebida.");
            }
        }

        private async Task QuandoPerguntarMenuHandler(BrokerMessage message)
        {
            var e = JsonSerializer.Deserialize<QuandoPerguntarMenuEventArgs>(message.Payload);
            if (e != null)
            {
                // Whatever ItemSelecionado holds after the subscribers run is sent back, including
                // the value that came in the payload if nobody changed it.
                QuandoPerguntarMenu?.Invoke(this, e);
                var response = new
                {
                    RequestId = message.RequestId,
                    MenuRetorno = e.ItemSelecionado
                };
                await _client.SendResponse(response);
            }
            else
            {
                throw new ApplicationException("Erro ao converter mensagem recebida.");
            }
        }

        private async Task QuandoPerguntarCampoHandler(BrokerMessage message)
        {
            var e = JsonSerializer.Deserialize<QuandoPerguntarCampoEventArgs>(message.Payload);
            if (e != null)
            {
                // Resposta, Cancelado and Validado are read after the event returns and sent
                // together in a single reply.
                QuandoPerguntarCampo?.Invoke(this, e);
                var response = new
                {
                    RequestId = message.RequestId,
                    Resposta = e.Resposta,
                    Cancelado = e.Cancelado,
                    Validado = e.Validado,
                };
                await _client.SendResponse(response);
            }
            else
            {
                throw new ApplicationException("Erro ao converter mensagem recebida.");
            }
        }

        private async Task QuandoDetectarTransacaoPendenteHandler(BrokerMessage message)
        {
            var e = JsonSerializer.Deserialize<QuandoDetectarTransacaoPendenteEventArgs>(message.Payload);
            if (e != null)
            {
                // Because StatusTransacao is ignored during deserialization, the reply carries the
                // enum default unless a subscriber sets it; it is sent as an int.
                QuandoDetectarTransacaoPendente?.Invoke(this, e);
                var response = new
                {
                    RequestId = message.RequestId,
                    StatusTransacao = (int)e.StatusTransacao,
                    Cancelado = e.Cancelado,
                };
                await _client.SendResponse(response);
            }
            else
            {
                throw new ApplicationException("Erro ao converter mensagem recebida.");
            }
        }

        /// <summary>
        /// Notify-only: the final response is passed to subscribers and nothing is sent back.
        /// </summary>
        private async Task QuandoFinalizarOperacaoHandler(BrokerMessage message)
        {
            var e = JsonSerializer.Deserialize<QuandoFinalizarOperacaoEventArgs>(message.Payload);
            if (e != null)
            {
                QuandoFinalizarOperacao?.Invoke(this, e);
            }
            else
            {
                throw new ApplicationException("Erro ao converter mensagem recebida.");
            }
        }

        /// <summary>
        /// Notify-only, like QuandoFinalizarOperacaoHandler; QuandoFinalizarTransacaoEventArgs is
        /// deserialized straight from the payload.
        /// </summary>
        private async Task QuandoFinalizarTransacaoHandler(BrokerMessage message)
        {
            var e = JsonSerializer.Deserialize<QuandoFinalizarTransacaoEventArgs>(message.Payload);
            if (e != null)
            {
                QuandoFinalizarTransacao?.Invoke(this, e);
            }
            else
            {
                throw new ApplicationException("Erro ao converter mensagem recebida.");
            }
        }

        /// <summary>
        /// Fazer uma leitura específica no PinPad conectado.
        /// </summary>
        public async Task<string?> ObterDadoPinPad(
            TefDadoPinPad tipoDado,
            int timeOut = 0,
            int minLength = 0,
            int maxLength = 0
        ) {
            // Anonymous-object property names become the JSON field names of the request, so
            // renaming them changes what the server receives.
            var request = new
            {
                tipoDado,
                timeOut,
                minLength,
                maxLength
            };

            // The operation name comes from nameof, so renaming this method also renames the
            // remote call.
            var ret = await _client.SendAsync(MODULE, nameof(ObterDadoPinPad), request);

            // If SendAsync returns no message, the result is an empty string; a reply whose
            // payload deserializes to null gives null instead.
            if (ret != null)
            {
                var result = JsonSerializer.Deserialize<TefResponse<string>>(ret.Payload);
                return result?.Value;
            }

            return string.Empty;
        }

        /// <summary>
        /// Efetua uma ação da rede autorizada.
        /// </summary>
        public async Task EfetuarAdministrativa(
            TefOperacao operacao,
            string? identificadorOperacao = null
        ) {
            // The enum is sent as an int, and identificadorOperacao goes out under the field name
            // identificadorTransacao. Nothing is read from the reply.
            var request = new
            {
                operacao = (int)operacao,
                identificadorTransacao = identificadorOperacao,
            };

            await _client.SendAsync(MODULE, nameof(EfetuarAdministrativa), request);
        }

        /// <summary>
        /// Envia uma mensagem para o PinPad conectado.
        /// </summary>
        public async Task ExibirMensagemPinPad(string msgPinPad)
        {
            var request = new
            {
                msgPinPad = msgPinPad
            };

            await _client.SendAsync(MODULE, nameof(ExibirMensagemPinPad), request);
        }


        /// <summary>
        /// Exibe um menu no PinPad e retorna o item selecionado.
        /// </summary>
        public async Task<int> MenuPinPad(string titulo, List<string> opcoes, int timeout = 30000)
        {
            // The timeout defaults to 30000 and is passed through unchanged.
            var request = new
            {
                titulo = titulo,
                opcoes = opcoes,
                timeout = timeout
            };

            var ret = await _client.SendAsync(MODULE, nameof(MenuPinPad), request);
            // Both a missing reply and a null Value come back as -1, so callers cannot tell the
            // two apart.
            if (ret != null)
            {
                var result = JsonSerializer.Deserialize<TefResponse<int?>>(ret.Payload);
                return result?.Value ?? -1;
            }

            return -1;
        }

        /// <summary>
        /// Realiza uma transação de pagamento usando o componente ACBrTEFCHint.
        /// </summary>
        public async Task<TefResponse<TefACBrTEFResp>?> EfetuarPagamento(
            string identificadorTransacao,
            decimal? valorPagto = 0,
            int modalidade = 0,
            int[]? cartoesAceitos = null,
            int financiamento = 0,
            int parcelas = 0,
            DateTime? dataPreDatado = default,
            string? dadosAdicionais = null
        ) {
            // A null valorPagto becomes 0 through GetValueOrDefault, and a null cartoesAceitos
            // becomes an empty array, so those fields always reach the server with a value. For
            // example, calling with valorPagto null and cartoesAceitos null sends 0 and an empty
            // array.
            var request = new
            {
                identificadorTransacao = identificadorTransacao,
                valorPagto = valorPagto.GetValueOrDefault(),
                modalidade = modalidade,
                cartoesAceitos = cartoesAceitos ?? Array.Empty<int>(),
                financiamento = financiamento,
                parcelas = parcelas,
                dataPreDatado = dataPreDatado,
                dadosAdicionais = dadosAdicionais
            };

            var ret = await _client.SendAsync(MODULE, nameof(EfetuarPagamento), request);
            // Returns the whole TefResponse wrapper so callers can look at its fields as well as
            // the TefACBrTEFResp value; it is null when SendAsync returns no message.
            if (ret != null)
            {
                var respostaPagto = JsonSerializer.Deserialize<TefResponse<TefACBrTEFResp>>(ret.Payload);
                return respostaPagto;
            }

            return null;
        }

        /// <summary>
        /// Cancelar uma transação
        /// </summary>
        public async Task<TefResponse<bool>> CancelarPagamento(
            string NSU,
            string codigoAutorizacaoTransacao,
            DateTime dataHoraTransacao,
            decimal valorPagto,
            string codigoFinalizacao,
            string rede
        ) {
            // The fields here correspond to those of a TefACBrTEFResp returned by
            // EfetuarPagamento, such as NSU, CodigoAutorizacaoTransacao, Finalizacao and Rede.
            var request = new {
                NSU = NSU,
                codigoAutorizacaoTransacao = codigoAutorizacaoTransacao,
                dataHoraTransacao = dataHoraTransacao,
                valorPagto = valorPagto,
                codigoFinalizacao = codigoFinalizacao,
                rede = rede
            };

            // Returns null when SendAsync returns no message, even though the return type is not
            // marked nullable, so callers should check for it.
            var ret = await _client.SendAsync(MODULE, nameof(CancelarPagamento), request);
            if (ret != null)
            {
                return JsonSerializer.Deserialize<TefResponse<bool>>(ret.Payload);
            }

            return null;
        }
    }
}
