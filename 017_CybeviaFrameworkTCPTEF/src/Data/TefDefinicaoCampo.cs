/*
 * Mutable record describing one data-entry field: its prompt, capture mask, input type, length and
 * value limits, masking of typed input, validation kind, optional initial value and error or
 * confirmation messages, and barcode type, with no logic of its own.
 */
using System.Runtime.InteropServices.JavaScript;
using System.Text.Json.Serialization;

using Cybevia.Framework.TCP.TEF.Enums;

namespace Cybevia.Framework.TCP.TEF.Data
{
    public record TefDefinicaoCampo
    {
        public string TituloPergunta { get; set; }
        public string MascaraCaptura { get; set; }

        public TefTipoEntrada TipoEntrada { get; set; }

        /// <summary>
        /// No defaults or checks are set here, so unassigned length and value limits stay zero.
        /// </summary>
        public int TamanhoMinimo { get; set; }
        public int TamanhoMaximo { get; set; }

        public decimal ValorMinimo { get; set; }
        public decimal ValorMaximo { get; set; }

        public bool OcultarDadosDigitados { get; set; }

        public TefValidacaoDado ValidacaoDado { get; set; }
        public string? ValorInicial { get; set; }
        public string? MsgErroValidacao { get; set; }
        public string? MsgErroDadoMaior { get; set; }
        public string? MsgErroDadoMenor { get; set; }
        public string? MsgConfirmacaoDuplaDigitacao { get; set; }
        public TefTipoBarras TipoEntradaCodigoBarras { get; set; }
        /// <summary>
        /// System.Text.Json reads and writes this property under the JSON key "Tipo" instead of its
        /// C# name.
        /// </summary>
        [JsonPropertyName("Tipo")]
        public int TipoCampo { get; set; }
    }
}
