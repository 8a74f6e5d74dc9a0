/*
 * Holds the result fields of a TEF payment as plain settable properties. System.Text.Json fills it
 * when TefTcpClient deserializes a payment reply or an event payload, matching JSON fields against
 * these property names.
 */
using System;

namespace Cybevia.Framework.TCP.TEF.Data
{
    public class TefACBrTEFResp
    {
        public bool Sucesso { get; set; }
        public string NSU { get; set; }
        public string CodigoAutorizacaoTransacao { get; set; }
        public decimal ValorTotal { get; set; }
        public decimal ValorOriginal { get; set; }
        public string NomeAdministradora { get; set; }
        public string Rede { get; set; }
        public string ModalidadePagto { get; set; }
        public string ModalidadePagtoDescrita { get; set; }
        public string TextoEspecialOperador { get; set; }
        public string ImagemComprovante2aVia { get; set; }
        public bool Confirmar { get; set; }
        /// <summary>
        /// Nullable, so a missing or null JSON value leaves this null instead of zero.
        /// </summary>
        public int? QtdParcelas { get; set; }
        public string StatusTransacao { get; set; }
        public string CodigoBandeiraPadrao { get; set; }
        public string Finalizacao { get; set; }
        public string CodigoRedeAutorizada { get; set; }
        public string Instituicao { get; set; }
        public DateTime? DataHoraTransacaoLocal { get; set; }
    }
}
