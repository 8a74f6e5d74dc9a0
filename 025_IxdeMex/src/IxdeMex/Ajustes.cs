/*
 * A Windows Forms settings screen for a point-of-sale terminal. It pushes pending orders to a
 * remote PHP API and pulls products, users, categories and store settings back into local storage.
 * It also opens and closes the cash register with per-payment closing amounts and a printed
 * receipt, saves font, printer and SAT message settings, and cancels the last SAT fiscal coupon
 * with an optional printed slip. Several handlers take the first row from AjustesService.GetAll as
 * the settings record, change it and write it back. Ajustes_Load builds one "TxForma" text box per
 * payment method, and the closing code later finds those boxes by name and reads the payment ID
 * from each box's Tag.
 */
using Newtonsoft.Json;
using OpenAC.Net.Sat;
using OpenAC.Net.Sat.Demo;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Vip.Printer;
using Vip.Printer.Enums;
using QUARANIA.CrossCutting;
using QUARANIA.DAO.Model;
using QUARANIA.DAO.Model.Tabelas;
using QUARANIA.Service;
using IxdeMex.Models;

namespace IxdeMex
{
    public class Ajustes : Form
    {
        /// <summary>
        /// Gives both sync buttons their data access: reading pending orders with their products
        /// and payments, and writing the menus, products and users received from the server.
        /// </summary>
        private readonly SincronizacaoService Service = new SincronizacaoService();
        PagamentosService PagamentoService = new PagamentosService();
        CaixaService caixaService = new CaixaService();
        /// <summary>
        /// Replaced in the constructor by the program-wide user. Its IdRemoto is stamped on
        /// register opening and closing and printed on the closing receipt.
        /// </summary>
        ModelUsuarioLogado UsuarioLogado = new ModelUsuarioLogado();
        private AjustesDiversosService AjustesDiversos = new AjustesDiversosService();
        AjustesService AjustesService = new AjustesService();
        private Alimentacao form1 = new Alimentacao();
        /// <summary>
        /// Set only by button4_Click and read by Ajustes_FormClosing, which uses it to choose
        /// between simply reshowing Program.Sistema and running the logoff flow.
        /// </summary>
        bool Logoff = false;
        /// <summary>
        /// Set by SaveConfig from sat.config each time the last coupon is cancelled.
        /// </summary>
        private OpenConfig config;
        private OpenSat acbrSat;
        /// <summary>
        /// Rebuilt from Program.UltimoXml on each cancellation in button8_Click.
        /// </summary>
        private CFeCanc cfeCancAtual;

        private IContainer components = null;
        private Button button1;
        private Button button2;
        private Panel PainelFormasPG;
        private Label label1;
        private Button button6;
        private GroupBox groupBox2;
        private Button button7;
        private Label label5;
        private TextBox TxLetraPagamentos;
        private Label label4;
        private TextBox TxLetraProdutos;
        private Button BtnFundo;
        private Label label3;
        private TextBox TxFechamento;
        private Button BtnAbertura;
        private Label label2;
        private TextBox TxAbertura;
        private GroupBox groupBox1;
        private Button button3;
        private Label label6;
        private TextBox TxColuna;
        private Button button4;
        private Button button5;
        private Label label7;
        private TextBox TxtImpressora;
        private Button button8;
        private Label label8;
        private ComboBox CbModeloImpressora;
        private Label label9;
        private ComboBox CbNota;
        private GroupBox groupBox3;
        private Button button9;
        private Label label13;
        private TextBox TxMensagem;

        /// <summary>
        /// The logged-in user is taken from Program before any handler can run, because opening,
        /// closing, stock entry and the receipts all read it.
        /// </summary>
        public Ajustes()
        {
            UsuarioLogado = Program.UsuarioLogado;
            InitializeComponent();
        }

        /// <summary>
        /// Builds one ModelSinc per pending order with that order's pending products and payments,
        /// serializes it to JSON and posts it to SendDadosPDVOffPedidos. Because each post is
        /// awaited in turn, a failed post stops the loop with the earlier orders already sent. In
        /// that case the catch shows the error and re-enables the button without closing the form.
        /// </summary>
        private async void button1_ClickAsync(object sender, EventArgs e)
        {
            // Disabled while the posts are awaited so a second click cannot start a parallel run
            // over the same orders.
            button1.Enabled = false;
            try
            {
                var Pedidos = Service.ListarPedidos(new PedidosSQL());
                foreach (var x in Pedidos)
                {
                    ModelSinc Envio = new ModelSinc();
                    Envio.ID = x.ID;
                    Envio.DataHora = x.DataHora;
                    Envio.IdUsuario = x.IdUsuario;
                    Envio.Produtos = Service.ListarProdutosPendentes(x.ID);
                    Envio.Pagamentos = Service.ListaPagamentosPendentes(x.ID);
                    string Json = JsonConvert.SerializeObject(Envio);
                    await EnviaPost(Json, x.ID, "SendDadosPDVOffPedidos");
                }
                MessageBox.Show("Registros Sincronizados com sucesso");
                button1.Enabled = true;
                Close();
            }
            catch (Exception es)
            {
                MessageBox.Show("Erros encontrados, segue o log: " + es.Message);
                button1.Enabled = true;
            }
        }

        private void button2_Click(object sender, EventArgs e)
        {
            try
            {
                button2.Enabled = false;
                string Chave = ConfigurationManager.AppSettings["ChaveUrl"];
                string IDLoja = ConfigurationManager.AppSettings["IdLoja"];
                string Url = ConfigurationManager.AppSettings["Url"];
                // The API key and store ID are appended from the app settings exactly as they are
                // stored.
                var GET_URL = Url + "/api_exemplo.php?metodo=GetDadosPDVOff&api_key=" + Chave + "&id_loja=" + IDLoja;
                var request = (HttpWebRequest)WebRequest.Create(GET_URL);
                request.Method = "GET";
                request.UserAgent = "RequisicaoWebDemo";
                var response = request.GetResponse();
                var resStream = response.GetResponseStream();
                var reader = new StreamReader(resStream, Encoding.UTF8);
                var rawmessage = reader.ReadToEnd();
                resStream.Close();
                response.Close();
                var RecebimentoJson = JsonConvert.DeserializeObject<ModelRecebimento>(rawmessage.ToString());
                List<Produtos> Produtos = new List<Produtos>();
                // Produto, Usuario and Categoria must all be present in the JSON; a null list
                // makes its foreach throw into the catch before anything is written.
                foreach (var x in RecebimentoJson.Produto)
                {
                    Produtos.Add(x.ToDomain());
                }
                List<UsuariosSQL> users = new List<UsuariosSQL>();
                foreach (var x in RecebimentoJson.Usuario)
                {
                    users.Add(x.ToDomain());
                }
                List<MenusSQL> menus = new List<MenusSQL>();
                foreach (var x in RecebimentoJson.Categoria)
                {
                    menus.Add(x.ToDomain());
                }
                // Needs at least one settings row; with none, Vonfig is null and the next line
                // throws into the catch.
                var Vonfig = AjustesService.GetAll().FirstOrDefault();
                Vonfig.nome_loja = RecebimentoJson.nome_loja;
                Vonfig.TemaBase64 = RecebimentoJson.thema_b64;
                Vonfig.TipoLoja = RecebimentoJson.tipo_loja;
                // The settings row is saved before the inserts, so a failure in a later insert
                // still leaves the new store name and theme stored.
                AjustesService.Update(Vonfig);
                Service.InsereMenus(menus);
                Service.InsereProdutos(Produtos);
                Service.AjustaRelacionamentos();
                Service.InsereUsuarios(users);
                MessageBox.Show("Todos os registros sincronizados com sucesso");
                button2.Enabled = true;
                Close();
            }
            catch (Exception es)
            {
                MessageBox.Show("Erros encontrados, segue o log: " + es.Message);
            }
        }

        /// <summary>
        /// Attached to every payment button built in Ajustes_Load; clicking those buttons has no
        /// effect.
        /// </summary>
        void BtnClick(Object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Fills the printer, font and SAT message fields from the settings row. It enables either
        /// the opening or the closing controls depending on whether a register session is open,
        /// then lays out one button and one amount box per payment method inside PainelFormasPG.
        /// Any exception, including a bad image, stops the layout at that point and is shown in a
        /// message box.
        /// </summary>
        private void Ajustes_Load(object sender, EventArgs e)
        {
            try
            {
                var Aj = AjustesService.GetAll().FirstOrDefault();
                TxColuna.Text = Aj.ColunasImpressora.ToString();
                TxtImpressora.Text = Aj.Impressora;
                // An open session is a caixa row that has an opening user but no closing user.
                var Valor = caixaService.Find(" IdUsuarioAbertura IS NOT NULL and IdUsuarioFechamento IS NULL ");
                bool SNCaixa = false;
                if (Valor.Count() > 0)
                {
                    BtnAbertura.Enabled = false;
                    TxAbertura.Enabled = false;
                }
                // With no open session, the closing controls are disabled and SNCaixa disables
                // every per-payment box built below. With one or more open sessions, only the
                // opening controls are disabled.
                if (Valor.Count() == 0)
                {
                    BtnFundo.Enabled = false;
                    TxFechamento.Enabled = false;
                    SNCaixa = true;
                }
                var Vonfig = AjustesService.GetAll().FirstOrDefault();
                TxLetraPagamentos.Text = Vonfig.FontPagamento.ToString();
                TxLetraProdutos.Text = Vonfig.FontProdutos.ToString();
                CbModeloImpressora.Text = Vonfig.MarcaImpressora.ToString();
                CbNota.Text = Vonfig.Imprimir.ToString();
                TxMensagem.Text = Vonfig.MsgSat;
                PagamentosSQL Envio = new PagamentosSQL();
                var Pagamentos = PagamentoService.ListaPagamentos(Envio);
                int Pos = 0;
                int Pos2 = 0;
                foreach (var x in Pagamentos)
                {
                    Button btn = new Button();
                    btn.Name = x.Nome + "_" + x.ID.ToString();
                    btn.Text = x.Nome;
                    btn.Font = new Font(new FontFamily("Microsoft Sans Serif"), 10f, FontStyle.Bold);
                    btn.TextAlign = ContentAlignment.BottomCenter;
                    btn.Tag = "Pagamento_" + x.ID.ToString();
                    // Integer division by one more than the number of methods. For example, a
                    // 781-pixel panel with 3 methods gives 781/4 = 195, minus 5, so 190-pixel
                    // square buttons.
                    btn.Width = PainelFormasPG.Width / (Pagamentos.Count() + 1) - 5;
                    btn.Height = btn.Width;
                    btn.Click += new System.EventHandler(this.BtnClick);
                    btn.UseVisualStyleBackColor = false;
                    // Imagem, when given, must be valid base64 image data. Otherwise the catch
                    // reports the error, and the remaining payments never get buttons.
                    if (!string.IsNullOrEmpty(x.Imagem))
                        btn.Image = Image.FromStream((Stream)new MemoryStream(Convert.FromBase64String(x.Imagem)));
                    btn.FlatStyle = FlatStyle.Flat;
                    btn.FlatAppearance.BorderSize = 0;
                    btn.ImageAlign = ContentAlignment.TopCenter;
                    PainelFormasPG.Controls.Add(btn);
                    // Buttons step right by width plus 10; with 190-pixel buttons they sit at x =
                    // 0, 200 and 400. The panel's AutoScroll handles any overflow.
                    btn.Location = new Point((btn.Width + 10) * Pos, 0);
                    Pos2 = btn.Height;
                    TextBox Txt = new TextBox();
                    // Every box gets the same name so Controls.Find("TxForma") returns them all.
                    // The Tag holds the payment ID that InsereFechamento and BtnFundo_Click rely
                    // on.
                    Txt.Name = "TxForma";
                    Txt.Font = new Font(new FontFamily("Microsoft Sans Serif"), 10f, FontStyle.Bold);
                    Txt.Tag = x.ID;
                    Txt.Width = PainelFormasPG.Width / (Pagamentos.Count() + 1) - 5;
                    PainelFormasPG.Controls.Add(Txt);
                    // Placed 5 pixels under its button, in the same column.
                    Txt.Location = new Point((btn.Width + 10) * Pos, btn.Height + 5);
                    Txt.Enabled = !SNCaixa;
                    Pos++;
                }
            }
            catch (Exception es)
            {
                MessageBox.Show("Erros encontrados, segue o log: " + es.Message);
            }
        }

        /// <summary>
        /// Layout is computed once in Ajustes_Load, so resizing the form does not reposition the
        /// payment controls.
        /// </summary>
        private void Ajustes_SizeChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Called only from BtnFundo_Click after the register closing row is saved. It stores one
        /// FechamentoSQL per payment box, with the payment ID from the Tag and the typed text as
        /// the value, and disables the boxes. It then prints a closing receipt with order totals,
        /// opening amount, each method's typed amount and the fund amount, and closes the form.
        /// </summary>
        private void InsereFechamento()
        {
            // searchAllChildren is false, which works because the boxes were added directly to the
            // panel.
            var Txts = PainelFormasPG.Controls.Find("TxForma", false);
            int QdaPagamentos = Txts.Count();
            List<FechamentoSQL> FechamentolSQL = new List<FechamentoSQL>();
            for (int i = 0; i < QdaPagamentos; i++)
            {
                FechamentoSQL Envio = new FechamentoSQL();
                Envio.IdPagamento = Convert.ToInt32(Txts[i].Tag);
                // The amount is kept as the raw typed text; it is not parsed or checked here.
                Envio.ValorPG = Txts[i].Text;
                FechamentolSQL.Add(Envio);
                Txts[i].Enabled = false;
            }
            PagamentoService.InsereFechamento(FechamentolSQL);
            MessageBox.Show("Fechamento de caixa inserido com sucesso");
            UsuarioLogado.FechamentoInserido = true;
            //Inserir Impressão do caixa
            var Ajustes = AjustesService.GetAll().FirstOrDefault();
            var Soma = caixaService.SomaFechamento(new SomaFechamento());
            var vValorCaixa = caixaService.DadosCaixa(new CaixaSQL());
            // This receipt always uses the Daruma printer type; the MarcaImpressora setting is not
            // consulted.
            Printer print = new Printer(Ajustes.Impressora, PrinterType.Daruma);
            print.AlignCenter();
            print.BoldMode("*Comprovante Operacao Caixa");
            print.WriteLine(Ajustes.nome_loja);
            print.NewLine();
            print.WriteLine(DateTime.Now.ToString());
            print.WriteLine(Uteis.CalculaLinha(".", ".", Ajustes.ColunasImpressora, "."));
            print.NewLine();
            print.AlignCenter();
            print.WriteLine("Fechamento de caixa");
            print.WriteLine("Resumo do dia");
            print.AlignLeft();
            // ValorTotal is SQLite's sum, with a point before its cents (null with no orders).
            print.WriteLine(Uteis.CalculaLinha("Total Pedidos=" + Soma.QtdPedidos.ToString(), "R$" + Convert.ToDecimal(Soma.ValorTotal, System.Globalization.CultureInfo.InvariantCulture).ToString("N2"), Ajustes.ColunasImpressora, "."));
            print.AlignCenter();
            print.BoldMode("*Resumo dos Pagamentos");
            print.AlignLeft();
            print.WriteLine(Uteis.CalculaLinha("Valor de abertura", "R$" + vValorCaixa.VlCaixaAbertura, Ajustes.ColunasImpressora, "."));
            PagamentosSQL EnvioPG = new PagamentosSQL();
            var Pagamentos = PagamentoService.ListaPagamentos(EnvioPG);
            // For each payment method, the printed value comes from the box whose Tag equals its
            // ID. A method without a box prints an empty value.
            foreach (var x in Pagamentos)
            {
                var pNome = x.Nome;
                var pValor = "";
                for (int i = 0; i < QdaPagamentos; i++)
                {
                    if (Convert.ToInt32(Txts[i].Tag) == x.ID)
                    {
                        pValor = Txts[i].Text;
                    }
                }
                print.WriteLine(Uteis.CalculaLinha(pNome, pValor, Ajustes.ColunasImpressora, "."));
            }
            // Printed on the receipt as "Fundo de caixa", taken from the closing amount that
            // BtnFundo_Click has just saved.
            print.WriteLine(Uteis.CalculaLinha("Fundo de caixa", "R$" + vValorCaixa.VlCaixaFechamento, Ajustes.ColunasImpressora, "."));
            print.NewLines(4);
            print.WriteLine("Operador ID: " + UsuarioLogado.IdRemoto.ToString());
            print.WriteLine("Nome: " + UsuarioLogado.nome);
            print.NewLines(4);
            print.PartialPaperCut();
            print.PrintDocument(1);
            Close();
        }

        /// <summary>
        /// Normal closing reshows the main screen. After a logoff it clears the program-wide user
        /// and shows PDVAlimentacao modally before reshowing the main screen. Logoff is cleared
        /// before the extra Close, so any re-entry into this handler takes the plain branch.
        /// </summary>
        private void Ajustes_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!Logoff)
            {
                Program.Sistema.Show();
            }
            else
            {
                Program.UsuarioLogado = null;
                using (var form = new PDVAlimentacao())
                {
                    DialogResult result = form.ShowDialog();
                }
                Logoff = false;
                // Mono ignores a Close made while the form is closing; show the sales screen here.
                Program.Sistema.Show();
                Close();
            }
        }

        /// <summary>
        /// Saves a register opening with the current user's remote ID and the typed amount as text,
        /// with no check on the text, then closes. On the next load, the open session disables
        /// these controls.
        /// </summary>
        private void BtnAbertura_Click(object sender, EventArgs e)
        {
            CaixaSQL Envio = new CaixaSQL();
            Envio.IdUsuarioAbertura = UsuarioLogado.IdRemoto;
            Envio.VlCaixaAbertura = TxAbertura.Text;
            caixaService.InsereAberturaCaixa(Envio);
            MessageBox.Show("Abertura de caixa registrado");
            Close();
        }

        /// <summary>
        /// Rejects the closing if any payment box is empty. Otherwise it saves the register closing
        /// with the fund amount and then runs InsereFechamento. With no payment methods there are
        /// no boxes to check, so the closing goes through.
        /// </summary>
        private void BtnFundo_Click(object sender, EventArgs e)
        {
            var Txts = PainelFormasPG.Controls.Find("TxForma", false);
            bool Vazio = false;
            for (int i = 0; i < Txts.Count(); i++)
            {
                // Only empty text is rejected; any other text passes, because values are stored as
                // text.
                if (Txts[i].Text == "")
                {
                    Vazio = true;
                    break;
                }
            }
            if (Vazio)
            {
                MessageBox.Show("Todos os campos de valores precisam estar preenchidos, mesmo com 0,00");
            }
            else
            {
                CaixaSQL Envio = new CaixaSQL();
                Envio.IdUsuarioFechamento = UsuarioLogado.IdRemoto;
                Envio.VlCaixaFechamento = TxFechamento.Text;
                caixaService.InsereFechamentoCaixa(Envio);
                InsereFechamento();
                MessageBox.Show("Fundo de caixa registrado");
                Close();
            }
        }

        private void button6_Click(object sender, EventArgs e)
        {
            PrintDocument pd = new PrintDocument();
            pd.DocumentName = " ";
            pd.PrintPage += printDoc_PrintPage;
            pd.Print();
        }

        /// <summary>
        /// Draws a single space in 1-point Verdana, one line-height from the top, and ends the
        /// document after one page.
        /// </summary>
        void printDoc_PrintPage(object sender, PrintPageEventArgs ppeArgs)
        {
            var graphics = ppeArgs.Graphics;
            var TipoFont2 = new Font("Verdana", 1);
            graphics.DrawString(" ", TipoFont2, Brushes.Black, 0, TipoFont2.GetHeight(graphics), new StringFormat());
            ppeArgs.HasMorePages = false;
        }

        private void button7_Click(object sender, EventArgs e)
        {
            Printer print = new Printer("Daruma DR800", PrinterType.Daruma);
        }

        private void button6_Click_1(object sender, EventArgs e)
        {
            PrintDocument pd = new PrintDocument();
            pd.PrintPage += printDoc_PrintPage;
            pd.Print();
        }

        /// <summary>
        /// This is the handler InitializeComponent wires to the "Abrir Gaveta" button. It prints
        /// one page through the PrintDocument's default printer settings, and that page carries
        /// only the blank string from printDoc_PrintPage.
        /// </summary>
        private void button6_Click_2(object sender, EventArgs e)
        {
            PrintDocument pd = new PrintDocument();
            pd.PrintPage += printDoc_PrintPage;
            pd.Print();
        }

        /// <summary>
        /// Posts JSON with the content type application/json to the given API method. It uses the
        /// same key, store ID and base URL settings as the GET in button2_Click.
        /// </summary>
        public async Task EnviaPost(string JsonSaida, int IDPedido, string Metodo)
        {
            string Chave = ConfigurationManager.AppSettings["ChaveUrl"];
            string IDLoja = ConfigurationManager.AppSettings["IdLoja"];
            string Url = ConfigurationManager.AppSettings["Url"];
            HttpClient client = new HttpClient();
            HttpResponseMessage result = await client.PostAsync(Url + "/api_exemplo.php?metodo=" + Metodo + "&api_key=" + Chave + "&id_loja=" + IDLoja, new StringContent(JsonSaida, Encoding.UTF8, "application/json")); ;
            // A refused post throws, so the caller does not report the orders as sent.
            result.EnsureSuccessStatusCode();
        }

        private void label4_Click(object sender, EventArgs e)
        {
        }

        private void textBox1_TextChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Both font boxes must hold whole numbers, because Convert.ToInt32 throws on empty or
        /// other text before anything is saved.
        /// </summary>
        private void button7_Click_1(object sender, EventArgs e)
        {
            AjustesIniciaisSQL Envio = new AjustesIniciaisSQL();
            Envio.FontPagamento = Convert.ToInt32(TxLetraPagamentos.Text);
            Envio.FontProdutos = Convert.ToInt32(TxLetraProdutos.Text);
            AjustesDiversos.GravaFonts(Envio);
            MessageBox.Show("Tamanho das letras gravado com sucesso");
            Close();
        }

        /// <summary>
        /// Requires only the column count and printer brand to be filled. Printer name and the Nota
        /// fiscal choice are saved even when empty, and TxColuna must hold a whole number.
        /// </summary>
        private void button3_Click(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(TxColuna.Text) && !string.IsNullOrEmpty(CbModeloImpressora.Text))
            {
                var Aj = AjustesService.GetAll().FirstOrDefault();
                Aj.Imprimir = CbNota.Text;
                // Every receipt in this form passes this column count to Uteis.CalculaLinha.
                Aj.ColunasImpressora = Convert.ToInt32(TxColuna.Text);
                Aj.Impressora = TxtImpressora.Text;
                Aj.MarcaImpressora = CbModeloImpressora.Text;
                AjustesService.Update(Aj);
                MessageBox.Show("Ajuste inserido com sucesso");
                Close();
            }
            else
            {
                MessageBox.Show("Todos os campos da area Ajustes da Impressora tem que estar preenchidos");
            }
        }

        /// <summary>
        /// Clearing only this form's user copy and setting Logoff makes Ajustes_FormClosing take
        /// the logoff branch, which also clears Program.UsuarioLogado.
        /// </summary>
        private void button4_Click(object sender, EventArgs e)
        {
            UsuarioLogado = null;
            Logoff = true;
            Close();
        }

        /// <summary>
        /// Opens stock entry without blocking, passing the current user; this form stays open.
        /// </summary>
        private void button5_Click(object sender, EventArgs e)
        {
            EntradaEstoque form = new EntradaEstoque(UsuarioLogado);
            form.Show();
        }

        /// <summary>
        /// Creates or loads sat.config in the application folder. It writes a fixed set of SAT
        /// values plus the DLL path, IE, IM and signature from the app settings, then saves the
        /// file. button8_Click calls it before each cancellation.
        /// </summary>
        public void SaveConfig(bool msg = true)
        {
            config = OpenConfig.CreateOrLoad(Path.Combine(Application.StartupPath, "sat.config"));
            config.Set("ModeloSat", ModeloSat.StdCall);
            config.Set("DllPath", ConfigurationManager.AppSettings["PathDll"]);
            config.Set("Ambiente", 1);
            config.Set("Ativacao", "00000000");
            config.Set("CodUF", "35");
            config.Set("Caixa", "1");
            config.Set("VersaoCFe", "0.08M");
            config.Set("SaveEnvio", true);
            config.Set("SaveCFe", true);
            config.Set("SaveCFeCanc", true);
            config.Set("SepararCNPJ", false);
            config.Set("SepararData", false);
            config.Set("EmitCNPJ", "00000000000000");
            config.Set("EmitIE", ConfigurationManager.AppSettings["IE"]);
            config.Set("EmitIM", ConfigurationManager.AppSettings["IM"]);
            config.Set("SignAC", ConfigurationManager.AppSettings["Chave"]);
            config.Save();
        }

        /// <summary>
        /// Rewrites the SAT config, builds a cancellation from Program.UltimoXml and asks the SAT
        /// to cancel the last sale. A return code of 7000 is the only value this code treats as
        /// success. On success the user may choose to print a slip built entirely from the original
        /// sale's data.
        /// </summary>
        private void button8_Click(object sender, EventArgs e)
        {
            SaveConfig(true);
            acbrSat = new OpenSat();
            cfeCancAtual = new CFeCanc(Program.UltimoXml);
            var X = Program.UltimoXml;
            CancelamentoSatResposta retorno = cfeCancAtual != null
                ? acbrSat.CancelarUltimaVenda(cfeCancAtual)
                : acbrSat.CancelarUltimaVenda(Program.UltimoXml);
            if (retorno.CodigoDeRetorno == 7000)
            {
                MessageBox.Show("Ultima CFE cancelada com sucesso");
                // Button captions are assigned before the Yes/No prompt below.
                MessageBoxManager.No = "Não";
                MessageBoxManager.Yes = "Sim";
                DialogResult result = MessageBox.Show("Deseja Imprimir cupom de cancelamento?", "Impressão", MessageBoxButtons.YesNo);
                if (result == DialogResult.No)
                {
                    return;
                }
                MessageBoxManager.Unregister();
                var EnvAjuste = AjustesService.GetAll().FirstOrDefault();
                PrinterType pTipo = PrinterType.Daruma;
                // The saved brand picks the printer type; any other value, including empty, keeps
                // Daruma.
                switch (EnvAjuste.MarcaImpressora)
                {
                    case "Daruma":
                        pTipo = PrinterType.Daruma;
                        break;

                    case "Bematech":
                        pTipo = PrinterType.Bematech;
                        break;

                    case "Epson":
                        pTipo = PrinterType.Epson;
                        break;
                }
                Printer print = new Printer(EnvAjuste.Impressora, pTipo);
                print.AlignCenter();
                print.WriteLine(Uteis.CalculaLinha(".", ".", EnvAjuste.ColunasImpressora, "."));
                print.WriteLine(X.InfCFe.Emit.XNome);
                print.WriteLine(X.InfCFe.Emit.EnderEmit.XLgr + " ," + X.InfCFe.Emit.EnderEmit.Nro);
                print.WriteLine("CNPJ" + Uteis.FormatCNPJ(X.InfCFe.Emit.CNPJ.ToString()) + " IE " + Uteis.FormatIE(X.InfCFe.Emit.IE.ToString()));
                print.WriteLine(Uteis.CalculaLinha(".", ".", EnvAjuste.ColunasImpressora, "."));
                print.AlignCenter();
                print.BoldMode("Extrato No. " + X.InfCFe.Ide.NCFe.ToString());
                print.BoldMode("CUPOM FISCAL ELETRONICO - SAT ");
                print.WriteLine(Uteis.CalculaLinha(".", ".", EnvAjuste.ColunasImpressora, "."));
                if (!string.IsNullOrEmpty(X.InfCFe.Dest.CPF))
                {
                    print.WriteLine("CPF do consumidor: " + X.InfCFe.Dest.CPF);
                }
                print.BoldMode(Uteis.CalculaLinha("TOTAL R$", X.InfCFe.Total.VCFe.ToString(), EnvAjuste.ColunasImpressora, " "));
                print.WriteLine(Uteis.CalculaLinha(".", ".", EnvAjuste.ColunasImpressora, "."));
                print.AlignCenter();
                print.WriteLine("DADOS DO CUPOM FISCAL ELETRONICO CANCELADO");
                print.BoldMode("SAT No. " + X.InfCFe.Ide.NSerieSAT.ToString());
                print.WriteLine(DateTime.Parse(X.InfCFe.Ide.DhEmissao.ToString()).ToString("dd-MM-yyyy - HH:mm:ss"));
                print.AlignCenter();
                print.NewLines(2);
                // Drops the first three characters of the Id, so Id must be at least three
                // characters long. The same trimmed key feeds both printed lines and the Code128
                // barcode.
                var Result = Uteis.CalculaOcteto(X.InfCFe.Id.Substring(3, X.InfCFe.Id.Length - 3));
                print.WriteLine(Result[0]);
                print.WriteLine(Result[1]);
                print.Code128(X.InfCFe.Id.Substring(3, X.InfCFe.Id.Length - 3));
                print.NewLines(2);
                print.QrCode(X.InfCFe.Ide.AssinaturaQrcode.ToString());
                print.WriteLine(Uteis.CalculaLinha(".", ".", EnvAjuste.ColunasImpressora, "."));
                print.AlignCenter();
                // The second section repeats the serial number, emission date, key and QR code of
                // the original sale.
                print.WriteLine("DADOS DO CUPOM FISCAL DE CANCELAMENTO");
                print.BoldMode("SAT No. " + X.InfCFe.Ide.NSerieSAT.ToString());
                print.WriteLine(DateTime.Parse(X.InfCFe.Ide.DhEmissao.ToString()).ToString("dd-MM-yyyy - HH:mm:ss"));
                print.NewLines(2);
                print.WriteLine(Result[0]);
                print.WriteLine(Result[1]);
                print.Code128(X.InfCFe.Id.Substring(3, X.InfCFe.Id.Length - 3));
                print.NewLines(2);
                print.QrCode(X.InfCFe.Ide.AssinaturaQrcode.ToString());
                print.NewLines(8);
                // Here the document is sent before the partial cut, the reverse of the order in
                // InsereFechamento.
                print.PrintDocument(1);
                print.PartialPaperCut();
            }
            else
            {
                // For any code other than 7000, only this message appears and nothing is printed.
                MessageBox.Show("Ocorreu um erro no cancelamento da CFE, o arquivo de venda foi salvo");
            }
        }

        /// <summary>
        /// Saves the SAT message into the settings row. Unlike the other confirm buttons, the form
        /// stays open afterwards.
        /// </summary>
        private void button9_Click(object sender, EventArgs e)
        {
            var Aj = AjustesService.GetAll().FirstOrDefault();
            Aj.MsgSat = TxMensagem.Text;
            AjustesService.Update(Aj);
            MessageBox.Show("Mensagem do S@T Atualizada");
        }

        /// <summary>
        /// Disposes the designer's component container along with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and places the controls and wires events. button6 runs button6_Click_2 and
        /// button7 runs button7_Click_1. The form's Load, FormClosing and SizeChanged events go to
        /// the handlers above.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Ajustes));
            button1 = new Button();
            button2 = new Button();
            PainelFormasPG = new Panel();
            label1 = new Label();
            button6 = new Button();
            groupBox2 = new GroupBox();
            button7 = new Button();
            label5 = new Label();
            TxLetraPagamentos = new TextBox();
            label4 = new Label();
            TxLetraProdutos = new TextBox();
            BtnFundo = new Button();
            label3 = new Label();
            TxFechamento = new TextBox();
            BtnAbertura = new Button();
            label2 = new Label();
            TxAbertura = new TextBox();
            groupBox1 = new GroupBox();
            label9 = new Label();
            CbNota = new ComboBox();
            CbModeloImpressora = new ComboBox();
            label8 = new Label();
            label7 = new Label();
            TxtImpressora = new TextBox();
            button3 = new Button();
            label6 = new Label();
            TxColuna = new TextBox();
            button4 = new Button();
            button5 = new Button();
            button8 = new Button();
            groupBox3 = new GroupBox();
            button9 = new Button();
            label13 = new Label();
            TxMensagem = new TextBox();
            groupBox2.SuspendLayout();
            groupBox1.SuspendLayout();
            groupBox3.SuspendLayout();
            SuspendLayout();
            // 
            // button1
            // 
            button1.Location = new Point(5, 15);
            button1.Name = "button1";
            button1.Size = new Size(116, 66);
            button1.TabIndex = 0;
            button1.Text = "Sincronizar Pedidos";
            button1.UseVisualStyleBackColor = true;
            button1.Click += new EventHandler(button1_ClickAsync);
            // 
            // button2
            // 
            button2.Location = new Point(127, 15);
            button2.Name = "button2";
            button2.Size = new Size(116, 66);
            button2.TabIndex = 1;
            button2.Text = "Sincronizar Menus e Produtos";
            button2.UseVisualStyleBackColor = true;
            button2.Click += new EventHandler(button2_Click);
            // 
            // PainelFormasPG
            // 
            PainelFormasPG.AutoScroll = true;
            PainelFormasPG.Location = new Point(5, 274);
            PainelFormasPG.Name = "PainelFormasPG";
            PainelFormasPG.Size = new Size(781, 147);
            PainelFormasPG.TabIndex = 2;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(5, 258);
            label1.Name = "label1";
            label1.Size = new Size(116, 13);
            label1.TabIndex = 3;
            label1.Text = "Fechamento detalhado";
            // 
            // button6
            // 
            button6.ForeColor = SystemColors.ControlText;
            button6.Location = new Point(249, 15);
            button6.Name = "button6";
            button6.Size = new Size(116, 66);
            button6.TabIndex = 6;
            button6.Text = "Abrir Gaveta";
            button6.UseVisualStyleBackColor = true;
            button6.Click += new EventHandler(button6_Click_2);
            // 
            // groupBox2
            // 
            groupBox2.Controls.Add(button7);
            groupBox2.Controls.Add(label5);
            groupBox2.Controls.Add(TxLetraPagamentos);
            groupBox2.Controls.Add(label4);
            groupBox2.Controls.Add(TxLetraProdutos);
            groupBox2.Location = new Point(515, 12);
            groupBox2.Name = "groupBox2";
            groupBox2.Size = new Size(278, 101);
            groupBox2.TabIndex = 10;
            groupBox2.TabStop = false;
            groupBox2.Text = "Ajustes de letra";
            // 
            // button7
            // 
            button7.Location = new Point(79, 66);
            button7.Name = "button7";
            button7.Size = new Size(95, 29);
            button7.TabIndex = 14;
            button7.Text = "Confirmar";
            button7.UseVisualStyleBackColor = true;
            button7.Click += new EventHandler(button7_Click_1);
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.Location = new Point(134, 21);
            label5.Name = "label5";
            label5.Size = new Size(136, 13);
            label5.TabIndex = 13;
            label5.Text = "Tamanho letra pagamentos";
            // 
            // TxLetraPagamentos
            // 
            TxLetraPagamentos.Location = new Point(137, 37);
            TxLetraPagamentos.Name = "TxLetraPagamentos";
            TxLetraPagamentos.Size = new Size(116, 20);
            TxLetraPagamentos.TabIndex = 12;
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Location = new Point(3, 21);
            label4.Name = "label4";
            label4.Size = new Size(119, 13);
            label4.TabIndex = 11;
            label4.Text = "Tamanho letra produtos";
            // 
            // TxLetraProdutos
            // 
            TxLetraProdutos.Location = new Point(6, 37);
            TxLetraProdutos.Name = "TxLetraProdutos";
            TxLetraProdutos.Size = new Size(116, 20);
            TxLetraProdutos.TabIndex = 10;
            // 
            // BtnFundo
            // 
            BtnFundo.Location = new Point(8, 471);
            BtnFundo.Name = "BtnFundo";
            BtnFundo.Size = new Size(157, 26);
            BtnFundo.TabIndex = 13;
            BtnFundo.Text = "Confirma Fundo";
            BtnFundo.UseVisualStyleBackColor = true;
            BtnFundo.Click += new EventHandler(BtnFundo_Click);
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new Point(10, 427);
            label3.Name = "label3";
            label3.Size = new Size(80, 13);
            label3.TabIndex = 12;
            label3.Text = "Fundo de caixa";
            // 
            // TxFechamento
            // 
            TxFechamento.Location = new Point(8, 445);
            TxFechamento.Name = "TxFechamento";
            TxFechamento.Size = new Size(156, 20);
            TxFechamento.TabIndex = 11;
            // 
            // BtnAbertura
            // 
            BtnAbertura.Location = new Point(7, 213);
            BtnAbertura.Name = "BtnAbertura";
            BtnAbertura.Size = new Size(157, 26);
            BtnAbertura.TabIndex = 16;
            BtnAbertura.Text = "Confirma Abertura";
            BtnAbertura.UseVisualStyleBackColor = true;
            BtnAbertura.Click += new EventHandler(BtnAbertura_Click);
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new Point(10, 171);
            label2.Name = "label2";
            label2.Size = new Size(90, 13);
            label2.TabIndex = 15;
            label2.Text = "Abertura de caixa";
            // 
            // TxAbertura
            // 
            TxAbertura.Location = new Point(8, 187);
            TxAbertura.Name = "TxAbertura";
            TxAbertura.Size = new Size(156, 20);
            TxAbertura.TabIndex = 14;
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(label9);
            groupBox1.Controls.Add(CbNota);
            groupBox1.Controls.Add(CbModeloImpressora);
            groupBox1.Controls.Add(label8);
            groupBox1.Controls.Add(label7);
            groupBox1.Controls.Add(TxtImpressora);
            groupBox1.Controls.Add(button3);
            groupBox1.Controls.Add(label6);
            groupBox1.Controls.Add(TxColuna);
            groupBox1.Location = new Point(515, 119);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new Size(278, 149);
            groupBox1.TabIndex = 15;
            groupBox1.TabStop = false;
            groupBox1.Text = "Ajuste da Impressora";
            // 
            // label9
            // 
            label9.AutoSize = true;
            label9.Location = new Point(135, 68);
            label9.Name = "label9";
            label9.Size = new Size(57, 13);
            label9.TabIndex = 20;
            label9.Text = "Nota fiscal";
            // 
            // CbNota
            // 
            CbNota.FormattingEnabled = true;
            CbNota.Items.AddRange(new object[] { "Sempre Imprimir Fiscal", "Sempre Perguntar", "So cupom nao fiscal" });
            CbNota.Location = new Point(137, 84);
            CbNota.Name = "CbNota";
            CbNota.Size = new Size(116, 21);
            CbNota.TabIndex = 19;
            // 
            // CbModeloImpressora
            // 
            CbModeloImpressora.FormattingEnabled = true;
            CbModeloImpressora.Items.AddRange(new object[] { "Daruma", "Bematech", "Epson" });
            CbModeloImpressora.Location = new Point(7, 84);
            CbModeloImpressora.Name = "CbModeloImpressora";
            CbModeloImpressora.Size = new Size(121, 21);
            CbModeloImpressora.TabIndex = 18;
            // 
            // label8
            // 
            label8.AutoSize = true;
            label8.Location = new Point(6, 68);
            label8.Name = "label8";
            label8.Size = new Size(108, 13);
            label8.TabIndex = 17;
            label8.Text = "Modelo da Impressoa";
            // 
            // label7
            // 
            label7.AutoSize = true;
            label7.Location = new Point(135, 21);
            label7.Name = "label7";
            label7.Size = new Size(104, 13);
            label7.TabIndex = 16;
            label7.Text = "Nome da Impressora";
            // 
            // TxtImpressora
            // 
            TxtImpressora.Location = new Point(137, 37);
            TxtImpressora.Name = "TxtImpressora";
            TxtImpressora.Size = new Size(116, 20);
            TxtImpressora.TabIndex = 15;
            // 
            // button3
            // 
            button3.Location = new Point(79, 114);
            button3.Name = "button3";
            button3.Size = new Size(95, 29);
            button3.TabIndex = 14;
            button3.Text = "Confirmar";
            button3.UseVisualStyleBackColor = true;
            button3.Click += new EventHandler(button3_Click);
            // 
            // label6
            // 
            label6.AutoSize = true;
            label6.Location = new Point(4, 21);
            label6.Name = "label6";
            label6.Size = new Size(45, 13);
            label6.TabIndex = 13;
            label6.Text = "Colunas";
            // 
            // TxColuna
            // 
            TxColuna.Location = new Point(6, 37);
            TxColuna.Name = "TxColuna";
            TxColuna.Size = new Size(116, 20);
            TxColuna.TabIndex = 12;
            // 
            // button4
            // 
            button4.ForeColor = SystemColors.ControlText;
            button4.Location = new Point(371, 15);
            button4.Name = "button4";
            button4.Size = new Size(116, 66);
            button4.TabIndex = 17;
            button4.Text = "Efetuar Logoff";
            button4.UseVisualStyleBackColor = true;
            button4.Click += new EventHandler(button4_Click);
            // 
            // button5
            // 
            button5.ForeColor = SystemColors.ControlText;
            button5.Location = new Point(5, 87);
            button5.Name = "button5";
            button5.Size = new Size(116, 66);
            button5.TabIndex = 18;
            button5.Text = "Estoque";
            button5.UseVisualStyleBackColor = true;
            button5.Click += new EventHandler(button5_Click);
            // 
            // button8
            // 
            button8.Location = new Point(129, 88);
            button8.Name = "button8";
            button8.Size = new Size(113, 65);
            button8.TabIndex = 19;
            button8.Text = "Cancelar Ultima Nota";
            button8.UseVisualStyleBackColor = true;
            button8.Click += new EventHandler(button8_Click);
            // 
            // groupBox3
            // 
            groupBox3.Controls.Add(button9);
            groupBox3.Controls.Add(label13);
            groupBox3.Controls.Add(TxMensagem);
            groupBox3.Location = new Point(248, 122);
            groupBox3.Name = "groupBox3";
            groupBox3.Size = new Size(261, 149);
            groupBox3.TabIndex = 21;
            groupBox3.TabStop = false;
            groupBox3.Text = "Mensagem pro S@T";
            // 
            // button9
            // 
            button9.Location = new Point(79, 114);
            button9.Name = "button9";
            button9.Size = new Size(95, 29);
            button9.TabIndex = 14;
            button9.Text = "Confirmar";
            button9.UseVisualStyleBackColor = true;
            button9.Click += new EventHandler(button9_Click);
            // 
            // label13
            // 
            label13.AutoSize = true;
            label13.Location = new Point(6, 18);
            label13.Name = "label13";
            label13.Size = new Size(59, 13);
            label13.TabIndex = 13;
            label13.Text = "Mensagem";
            // 
            // TxMensagem
            // 
            TxMensagem.Location = new Point(4, 34);
            TxMensagem.Multiline = true;
            TxMensagem.Name = "TxMensagem";
            TxMensagem.Size = new Size(254, 71);
            TxMensagem.TabIndex = 12;
            // 
            // Ajustes
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(800, 582);
            Controls.Add(groupBox3);
            Controls.Add(button8);
            Controls.Add(button5);
            Controls.Add(button4);
            Controls.Add(groupBox1);
            Controls.Add(BtnAbertura);
            Controls.Add(label2);
            Controls.Add(TxAbertura);
            Controls.Add(BtnFundo);
            Controls.Add(label3);
            Controls.Add(TxFechamento);
            Controls.Add(groupBox2);
            Controls.Add(button6);
            Controls.Add(label1);
            Controls.Add(PainelFormasPG);
            Controls.Add(button2);
            Controls.Add(button1);
            Icon = (Icon)resources.GetObject("$this.Icon");
            Name = "Ajustes";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Ajustes";
            FormClosing += new FormClosingEventHandler(Ajustes_FormClosing);
            Load += new EventHandler(Ajustes_Load);
            SizeChanged += new EventHandler(Ajustes_SizeChanged);
            groupBox2.ResumeLayout(false);
            groupBox2.PerformLayout();
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            groupBox3.ResumeLayout(false);
            groupBox3.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
