/*
 * Runs the payment step for the current order and then finishes it. On load it sums the order
 * lines into Total and builds one button and one amount box for each payment method read from the
 * database; every change to a box recomputes the change shown. Confirming takes the change back
 * out of the amounts and may have the SAT issue a coupon from them. It then writes the order with
 * the coupon XML, prints the receipt, empties Program.ModelTela and closes, and closing shows
 * Program.Sistema again. A refused coupon stops before anything is written or printed.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using OpenAC.Net.Sat;
using Vip.Printer;
using Vip.Printer.Enums;
using QUARANIA.CrossCutting;
using QUARANIA.DAO.Model;
using QUARANIA.Service;

namespace IxdeMex
{
    /// <summary>
    /// Checkout of the order in Program.ModelTela: the amount paid with each payment method, the
    /// order written with its items and payments, the fiscal coupon through the SAT as the
    /// "Nota fiscal" setting says, the receipt on the printer, and the sales screen cleared.
    /// </summary>
    public class Caixa : Form
    {
        private readonly PagamentosService PagamentoService = new PagamentosService();
        private readonly AjustesService AjustesService = new AjustesService();
        private readonly Panel PainelFormasPG = new Panel();
        private readonly Label LblTotal = new Label();
        private readonly Label LblTroco = new Label();
        private readonly Button BtnConfirmar = new Button();
        private readonly Button BtnVoltar = new Button();
        /// <summary>
        /// Holds the methods loaded in Caixa_Load; BtnConfirmar_Click finds a box's method here by
        /// the ID kept in the box's Tag.
        /// </summary>
        private List<PagamentosSQL> Pagamentos = new List<PagamentosSQL>();
        private decimal Total;

        public Caixa()
        {
            Text = "Pagamento";
            ClientSize = new Size(800, 400);
            StartPosition = FormStartPosition.CenterScreen;
            var fonte = new Font(new FontFamily("Microsoft Sans Serif"), 20, FontStyle.Bold);

            LblTotal.Name = "LblTotal";
            LblTotal.Font = fonte;
            LblTotal.SetBounds(10, 10, 380, 40);
            LblTroco.Name = "LblTroco";
            LblTroco.Font = fonte;
            LblTroco.SetBounds(400, 10, 390, 40);
            PainelFormasPG.Name = "PainelFormasPG";
            PainelFormasPG.AutoScroll = true;
            PainelFormasPG.SetBounds(10, 60, 780, 250);
            BtnConfirmar.Name = "BtnConfirmar";
            BtnConfirmar.Text = "Confirmar Pagamento";
            BtnConfirmar.Font = fonte;
            BtnConfirmar.SetBounds(10, 320, 480, 70);
            BtnConfirmar.Click += BtnConfirmar_Click;
            BtnVoltar.Name = "BtnVoltar";
            BtnVoltar.Text = "Voltar";
            BtnVoltar.Font = fonte;
            BtnVoltar.SetBounds(500, 320, 290, 70);
            BtnVoltar.Click += (s, e) => Close();
            Controls.AddRange(new Control[] { LblTotal, LblTroco, PainelFormasPG, BtnConfirmar, BtnVoltar });

            Load += Caixa_Load;
            FormClosed += (s, e) => { if (Program.Sistema != null) Program.Sistema.Show(); };
        }

        private void Caixa_Load(object sender, EventArgs e)
        {
            // Price times quantity for each line: 2 at 7.50 and 1 at 4.00 give 19.00.
            Total = Program.ModelTela.Sum(p => p.LbPreco * p.qtd);
            LblTotal.Text = "Total R$ " + Total.ToString("N2");
            Pagamentos = PagamentoService.ListaPagamentos(new PagamentosSQL());
            int Pos = 0;
            foreach (var x in Pagamentos)
            {
                Button btn = new Button();
                btn.Name = x.Nome + "_" + x.ID.ToString();
                btn.Text = x.Nome;
                btn.Tag = x.ID;
                btn.TextAlign = ContentAlignment.BottomCenter;
                btn.ImageAlign = ContentAlignment.TopCenter;
                btn.SetBounds(Pos * 190, 0, 180, 150);
                if (!string.IsNullOrEmpty(x.Imagem))
                {
                    btn.Image = Image.FromStream(new MemoryStream(Convert.FromBase64String(x.Imagem)));
                }
                TextBox Txt = new TextBox();
                // Every amount box shares this name, so Pago and the confirm step find all of them
                // with Controls.Find.
                Txt.Name = "TxForma";
                Txt.Tag = x.ID;
                Txt.Font = new Font(new FontFamily("Microsoft Sans Serif"), 14f, FontStyle.Bold);
                Txt.SetBounds(Pos * 190, 160, 180, 30);
                Txt.TextChanged += (s, a) => MostraTroco();
                // A click on the method puts what is still missing into its box.
                btn.Click += (s, a) => Txt.Text = Math.Max(Total - Pago() + Valor(Txt), 0).ToString("N2");
                PainelFormasPG.Controls.Add(btn);
                PainelFormasPG.Controls.Add(Txt);
                Pos++;
            }
            MostraTroco();
        }

        private static decimal Valor(Control Txt)
        {
            decimal valor;
            // Text that does not parse as a number in the current culture counts as 0, so an empty
            // or half-typed box adds nothing.
            return decimal.TryParse(Txt.Text, NumberStyles.Number, CultureInfo.CurrentCulture, out valor) ? valor : 0;
        }

        private decimal Pago()
        {
            return PainelFormasPG.Controls.Find("TxForma", false).Sum(Valor);
        }

        private void MostraTroco()
        {
            // Change is never shown as negative; while the payment falls short it reads 0.00.
            LblTroco.Text = "Troco R$ " + Math.Max(Pago() - Total, 0).ToString("N2");
        }

        private void BtnConfirmar_Click(object sender, EventArgs e)
        {
            if (Program.ModelTela.Count == 0 || Pago() < Total)
            {
                MessageBox.Show("O valor pago e menor que o total do pedido");
                return;
            }

            // Amounts paid per method; the change comes out of the methods in order, so the
            // payments add up to the total of the order.
            var troco = Pago() - Total;
            var ItensPGTO = new List<PagamentosSQL>();
            foreach (var Txt in PainelFormasPG.Controls.Find("TxForma", false))
            {
                var valor = Valor(Txt);
                // Example: a total of 45.00 with boxes of 20.00 and 30.00 gives change of 5.00.
                // The first box drops to 15.00, the second stays at 30.00, and the payments sum to
                // 45.00. A box reduced to 0 is left out.
                var desconto = Math.Min(troco, valor);
                troco -= desconto;
                valor -= desconto;
                if (valor > 0)
                {
                    var forma = Pagamentos.First(p => p.ID == Convert.ToInt32(Txt.Tag));
                    // Valor is stored with the invariant culture, and MontaCFe and Imprime parse
                    // it back with the same culture, so the decimal separator survives the round
                    // trip.
                    ItensPGTO.Add(new PagamentosSQL { ID = forma.ID, Nome = forma.Nome, Id_Externo = forma.Id_Externo, Valor = valor.ToString(CultureInfo.InvariantCulture) });
                }
            }

            // The first Ajustes row holds the store name, printer and fiscal settings used below.
            var Aj = AjustesService.GetAll().FirstOrDefault();
            CFe cupom = null;
            // With any other Imprimir value no coupon is issued and cupom stays null.
            var fiscal = Aj.Imprimir == "Sempre Imprimir Fiscal"
                || (Aj.Imprimir == "Sempre Perguntar" && MessageBox.Show("Emitir cupom fiscal?", "S@T", MessageBoxButtons.YesNo) == DialogResult.Yes);
            if (fiscal)
            {
                var resposta = new OpenSat().EnviarDadosVenda(MontaCFe(Aj, ItensPGTO));
                // Any return code other than 6000 shows the SAT's message and returns with the
                // form still open, so nothing is saved or printed and the user can try again.
                if (resposta.CodigoDeRetorno != 6000)
                {
                    MessageBox.Show("O S@T recusou a venda: " + resposta.Mensagem);
                    return;
                }
                cupom = resposta.Venda;
                Program.UltimoXml = cupom;
            }

            // The coupon XML goes with the order only when a coupon was issued; otherwise null is
            // passed.
            PagamentoService.InserePedidoCompleto(ItensPGTO, Program.ModelTela.Select(p => p.ToDomain()).ToList(), Program.UsuarioLogado.IdRemoto, cupom == null ? null : Xml(cupom));
            // Imprime and MontaCFe read Program.ModelTela, so both must run before the order is
            // cleared below.
            Imprime(Aj, ItensPGTO, Pago() - Total, cupom);

            // After the order is cleared, the sales screen redraws its products when it is an
            // Alimentacao. Close then fires FormClosed, which shows Program.Sistema.
            Program.ModelTela.Clear();
            var tela = Program.Sistema as Alimentacao;
            if (tela != null)
            {
                tela.DesenhaProdutos();
            }
            Close();
        }

        private CFe MontaCFe(QUARANIA.DAO.Model.Tabelas.Ajustes Aj, List<PagamentosSQL> ItensPGTO)
        {
            var cfe = new CFe();
            cfe.InfCFe.Emit.XNome = Aj.nome_loja;
            cfe.InfCFe.Emit.CNPJ = "00000000000000";
            cfe.InfCFe.Emit.IE = ConfigurationManager.AppSettings["IE"];
            cfe.InfCFe.InfAdic = Aj.MsgSat;
            // Items are numbered from 1 in order-line order; the product code is IdExterno, or the
            // ID when IdExterno is null.
            int n = 1;
            foreach (var p in Program.ModelTela.Select(x => x.ToSat()))
            {
                cfe.InfCFe.Det.Add(new CFeDet { NItem = n++, CProd = p.IdExterno ?? p.ID.ToString(), XProd = p.LbText, NCM = p.NCM, QCom = p.qtd, VUnCom = p.LbPreco });
            }
            foreach (var p in ItensPGTO)
            {
                // The method code is the numeric Id_Externo written with at least two digits, so 3
                // becomes "03".
                cfe.InfCFe.Pagto.Add(new CFeMp { CMp = p.Id_Externo.ToString("00"), VMp = decimal.Parse(p.Valor, CultureInfo.InvariantCulture) });
            }
            return cfe;
        }

        private static string Xml(CFe cupom)
        {
            using (var texto = new StringWriter())
            {
                new XmlSerializer(typeof(CFe)).Serialize(texto, cupom);
                return texto.ToString();
            }
        }

        private void Imprime(QUARANIA.DAO.Model.Tabelas.Ajustes Aj, List<PagamentosSQL> ItensPGTO, decimal troco, CFe cupom)
        {
            PrinterType pTipo = PrinterType.Daruma;
            if (Aj.MarcaImpressora == "Bematech") pTipo = PrinterType.Bematech;
            if (Aj.MarcaImpressora == "Epson") pTipo = PrinterType.Epson;
            Printer print = new Printer(Aj.Impressora, pTipo);
            print.AlignCenter();
            print.BoldMode(Aj.nome_loja);
            print.WriteLine(DateTime.Now.ToString());
            // Dots on both ends and as filler make a full line of dots: with 48 columns this is
            // one dot, 46 filler dots and one dot.
            print.WriteLine(Uteis.CalculaLinha(".", ".", Aj.ColunasImpressora, "."));
            print.AlignLeft();
            foreach (var p in Program.ModelTela)
            {
                // Quantity and name go on the left and the line amount on the right; a name too
                // long for the columns is cut so the amount stays whole.
                print.WriteLine(Uteis.CalculaLinha(p.qtd + " x " + p.LbText, (p.LbPreco * p.qtd).ToString("N2"), Aj.ColunasImpressora, " "));
            }
            print.BoldMode(Uteis.CalculaLinha("TOTAL R$", Total.ToString("N2"), Aj.ColunasImpressora, " "));
            foreach (var p in ItensPGTO)
            {
                print.WriteLine(Uteis.CalculaLinha(p.Nome, decimal.Parse(p.Valor, CultureInfo.InvariantCulture).ToString("N2"), Aj.ColunasImpressora, " "));
            }
            // troco is Pago() minus Total, the full change before it was taken out of the
            // payments.
            print.WriteLine(Uteis.CalculaLinha("Troco", troco.ToString("N2"), Aj.ColunasImpressora, " "));
            if (cupom != null)
            {
                print.AlignCenter();
                print.BoldMode("Extrato No. " + cupom.InfCFe.Ide.NCFe + " - CUPOM FISCAL ELETRONICO - SAT");
                // The first three characters of the Id are dropped before the key is split. For
                // example, 44 digits make 11 groups of four, six on the first line and five on the
                // second.
                var chave = Uteis.CalculaOcteto(cupom.InfCFe.Id.Substring(3));
                print.WriteLine(chave[0]);
                print.WriteLine(chave[1]);
                print.Code128(cupom.InfCFe.Id.Substring(3));
                print.QrCode(cupom.InfCFe.Ide.AssinaturaQrcode);
                print.WriteLine(Aj.MsgSat);
            }
            print.WriteLine("Operador: " + Program.UsuarioLogado.nome);
            print.NewLines(4);
            print.PartialPaperCut();
            print.PrintDocument(1);
        }
    }
}
