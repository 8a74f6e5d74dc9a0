// Stand-in for Vip.Printer (ESC/POS receipt printer library). No printer is driven: each
// PrintDocument appends the receipt, as plain text, to impressora/<printer name>.txt next to the
// program. Only the members the point of sale calls exist; alignment and bold are marked in text.
using System;
using System.IO;
using System.Linq;
using System.Text;
using Vip.Printer.Enums;

namespace Vip.Printer.Enums
{
    public enum PrinterType { Epson, Bematech, Daruma }
}

namespace Vip.Printer
{
    public class Printer
    {
        private readonly StringBuilder _buffer = new StringBuilder();
        private bool _centro;

        public string PrinterName { get; }

        public Printer(string printerName, PrinterType type)
        {
            PrinterName = string.IsNullOrWhiteSpace(printerName) ? "impressora" : printerName;
        }

        /// <summary>The text file that stands for this printer.</summary>
        public static string Arquivo(string printerName)
        {
            var nome = string.IsNullOrWhiteSpace(printerName) ? "impressora" : printerName;
            nome = new string(nome.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c).ToArray());
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "impressora", nome + ".txt");
        }

        public void AlignCenter() { _centro = true; }
        public void AlignLeft() { _centro = false; }
        public void WriteLine(string texto) { _buffer.AppendLine((_centro ? "    " : "") + texto); }
        public void BoldMode(string texto) { WriteLine("*" + texto + "*"); }
        public void NewLine() { _buffer.AppendLine(); }
        public void NewLines(int linhas) { for (var i = 0; i < linhas; i++) NewLine(); }
        public void Code128(string codigo) { WriteLine("[CODE128 " + codigo + "]"); }
        public void QrCode(string conteudo) { WriteLine("[QRCODE " + conteudo + "]"); }
        public void PartialPaperCut() { _buffer.AppendLine("-------- corte --------"); }

        public void PrintDocument(int copies = 1)
        {
            var arquivo = Arquivo(PrinterName);
            Directory.CreateDirectory(Path.GetDirectoryName(arquivo));
            for (var i = 0; i < copies; i++)
                File.AppendAllText(arquivo, _buffer.ToString(), Encoding.UTF8);
            _buffer.Clear();
        }
    }
}
