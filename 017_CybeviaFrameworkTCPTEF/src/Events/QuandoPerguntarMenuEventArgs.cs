/*
 * Menu prompt payload; the chosen ItemSelecionado goes back to the server as MenuRetorno.
 */
namespace Cybevia.Framework.TCP.TEF.Events
{
    public class QuandoPerguntarMenuEventArgs
    {
        public string? Titulo { get; set; }
        public string[]? Opcoes { get; set; }
        public int ItemSelecionado { get; set; }
    }
}
