/*
 * Payload of a QR code callback, raised as an event with no reply.
 */
namespace Cybevia.Framework.TCP.TEF.Events
{
    public class QuandoExibirQRCodeEventArgs
    {
        public string DadosQRCode { get; set; } = string.Empty;
    }
}
