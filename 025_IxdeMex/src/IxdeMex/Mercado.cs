/*
 * Runs a full-screen sales screen. Menu buttons switch between grids of product buttons, product
 * clicks build an order held in the shared Program.ModelTela list, and the right-hand panel lists
 * that order with its running total. BtnClick changes the list according to each button's tag, and
 * DesenhaProdutos rebuilds the order panel from the list after every change. The menus and grids
 * are built once, during the fourth SizeChanged event, and only when exactly one till is open. A
 * timer, with its interval taken from configuration, posts pending orders and till records to a
 * web service and then marks as synced the IDs the service reports back.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Forms;
using QUARANIA.CrossCutting;
using QUARANIA.DAO.Model;
using QUARANIA.DAO.Model.Tabelas;
using QUARANIA.Service;
using IxdeMex.Models;

namespace IxdeMex
{

    public class Mercado : Form
    {
        private int Pedido;

        /// <summary>
        /// Counts SizeChanged events; the layout and menus are built only when this reaches 4, so
        /// later resizes leave them as they are.
        /// </summary>
        private int passou = 0;

        /// <summary>
        /// Supplies the menu list, each menu's products and single products by ID for new order
        /// lines.
        /// </summary>
        private readonly TelaService Tela = new TelaService();

        /// <summary>
        /// Slot N holds the ID of the menu whose products sit in the panel named Painel_N.
        /// </summary>
        private int[] Paineis = new int[10];

        /// <summary>
        /// Reads pending orders with their products and payments, and records which orders and
        /// tills the server has confirmed.
        /// </summary>
        SincronizacaoService ServiceSincronizacao = new SincronizacaoService();
        AjustesDiversosService AjustesDiversos = new AjustesDiversosService();
        /// <summary>
        /// Used to check for an open till before the menus are built, and to read till records for
        /// upload.
        /// </summary>
        CaixaService caixaService = new CaixaService();

        /// <summary>
        /// DesenhaProdutos runs here and again in Load, so an order already held in
        /// Program.ModelTela is listed as soon as the form is built.
        /// </summary>
        public Mercado()
        {
            this.InitializeComponent();
            DesenhaProdutos();
        }

        /// <summary>
        /// Handles every button created at run time and dispatches on the text in its Tag: Btn_{id}
        /// removes one unit of an order line, Menu_{n} switches the visible product panel, and
        /// Produto_{productId}_{menuId} adds one unit. The checks use Contains and do not exclude
        /// each other, so every branch whose text matches runs in turn.
        /// </summary>
        private void BtnClick(object sender, EventArgs e)
        {
            var btn = sender as Button;
            if (btn.Tag.ToString().Contains("Btn_"))
            {
                var Valores = btn.Tag.ToString().Split('_');
                var IdProduto = Convert.ToInt32(Valores[1]);

                // The line is removed and, if units remain, appended again with one fewer.
                // DesenhaProdutos lists the newest entries first, so the reduced line moves to the
                // top. Example: with [A x2, B x3], pressing A's minus gives [B x3, A x1], and A is
                // shown first.
                var resultado = Program.ModelTela.ToList().Find(x => x.ID == IdProduto);
                Program.ModelTela.Remove(resultado);

                // A line at one unit is dropped rather than kept at zero.
                if (resultado.qtd == 1)
                {
                    DesenhaProdutos();
                }
                else
                {
                    resultado.qtd = resultado.qtd - 1;
                    Program.ModelTela.Add(resultado);
                    DesenhaProdutos();
                }
            }

            if (btn.Tag.ToString().Contains("Menu_"))
            {
                var Valores = btn.Tag.ToString().Split('_');

                // Valores[1] is the panel index set when the menu buttons were built, so this
                // finds Painel_{index}.
                var PainelBase = this.Controls.Find("Painel_" + Valores[1], true);

                // Each Painel_ index is hidden first. Find returns an empty array when no panel
                // has that name, and the catch absorbs the resulting index error.
                for (int i = 0; i < Paineis.Length; i++)
                {
                    var PainelAntigo = this.Controls.Find("Painel_" + i.ToString(), true);

                    try
                    {
                        PainelAntigo[0].Visible = false;
                    }
                    catch (Exception)
                    {

                    }

                }

                // Only the chosen menu's panel is left visible.
                PainelBase[0].Visible = true;


            }



            if (btn.Tag.ToString().Contains("Produto_"))
            {

                var Valores = btn.Tag.ToString().Split('_');


                // The product ID is the first number in the tag; the trailing menu ID is not used
                // here.
                var IdProduto = Convert.ToInt32(Valores[1]);


                // The shared list stays null until the first product is added, so the else branch
                // creates it.
                if (Program.ModelTela != null)
                {
                    // A product already in the order gains a unit and is moved to the end, which
                    // puts it at the top of the displayed list.
                    var tbTela = Program.ModelTela.ToList().Find(x => x.ID == IdProduto);

                    if (tbTela != null)
                    {
                        Program.ModelTela.Remove(tbTela);
                        tbTela.qtd = tbTela.qtd + 1;
                        Program.ModelTela.Add(tbTela);
                        DesenhaProdutos();
                    }
                    else
                    {
                        // A new line copies the product's trimmed name and its price from the
                        // service and starts at one unit. Of its fields, DesenhaProdutos reads
                        // only ID, TAG, LbText, LbPreco and qtd.
                        var Produto = Tela.CapturaProduto(Convert.ToInt32(Valores[1]));
                        var tb = new ProdutosTela();
                        tb.ID = Produto.ID;
                        tb.LOCATION = Painel4.Height / 10 * Pedido - 1;
                        tb.TAG = btn.Tag.ToString();
                        tb.NAME = "Pedido_" + Pedido.ToString();
                        tb.LbWidth = Painel4.Width - 40;
                        tb.LbName = "LblProduto";
                        tb.LbTag = "1";
                        tb.LbText = Produto.Nome.Trim();
                        tb.LbPreco = Produto.Preco;
                        tb.qtd = 1;

                        Program.ModelTela.Add(tb);

                        DesenhaProdutos();
                    }
                }
                else
                {
                    // Builds the same kind of line as the branch above, once the list exists.
                    Program.ModelTela = new List<ProdutosTela>();
                    var Produto = Tela.CapturaProduto(Convert.ToInt32(Valores[1]));
                    var tb = new ProdutosTela();
                    tb.ID = Produto.ID;
                    tb.LOCATION = Painel4.Height / 10 * Pedido - 1;
                    tb.TAG = btn.Tag.ToString();
                    tb.NAME = "Pedido_" + Pedido.ToString();
                    tb.LbWidth = Painel4.Width - 40;
                    tb.LbName = "LblProduto";
                    tb.LbTag = "1";
                    tb.LbText = Produto.Nome.Trim();
                    tb.LbPreco = Produto.Preco;
                    tb.qtd = 1;

                    Program.ModelTela.Add(tb);


                    DesenhaProdutos();
                }





            }


        }

        /// <summary>
        /// Timer.Interval is in milliseconds, so the Timer setting is read in those units and
        /// replaces the designer's 10000.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {


            var value = ConfigurationManager.AppSettings["Timer"];
            TimerEnvioDados.Interval = Convert.ToInt32(value);
            TimerEnvioDados.Enabled = true;


            // Centres the total label inside Painel3 at its current size. Example: with the
            // designer's 316x100 panel and 162x73 label this gives (77, 14).
            var y = Painel3.Height / 2 - LblPreco.Height / 2;
            var x = Painel3.Width / 2 - LblPreco.Width / 2;


            LblPreco.Location = new Point(x, y);

            DesenhaProdutos();


        }

        private void button1_Click_1(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Runs on every resize but builds the layout only on the fourth event. The till query and
        /// the font lookup still run each time.
        /// </summary>
        public void Form1_SizeChanged(object sender, EventArgs e)
        {

            // A till counts as open when it has an opening user and no closing user.
            var caixa = caixaService.Find(" IdUsuarioAbertura IS NOT NULL and IdUsuarioFechamento IS NULL ");
            var date = AjustesDiversos.RetornaFonts(new AjustesIniciaisSQL());

            // FontProdutos sets the point size of the product button text.
            var fr = date.FontProdutos;
            passou++;
            if (passou == 4)
            {
                // The layout uses integer division. The left two thirds hold Painel1 (top quarter)
                // and Painel5 (menu strip); the right third holds Painel3 (total) above Painel4
                // (order lines). Example: a 1920x1080 form gives Painel1 1280x270, and Painel4
                // 640x810 at (1280, 270).
                this.Painel1.Width = this.Width / 3 * 2;
                this.Painel1.Height = this.Height / 4;
                this.Painel1.Location = new Point(0, 0);

                // BtnFinalizar takes three quarters of Painel1, and BtnOutros takes the remaining
                // quarter to its right.
                this.BtnFinalizar.Width = Painel1.Width / 4 * 3;
                this.BtnFinalizar.Height = Painel1.Height;
                this.BtnFinalizar.Location = new Point(0, 0);


                this.BtnOutros.Width = Painel1.Width / 4;
                this.BtnOutros.Height = Painel1.Height;
                this.BtnOutros.Location = new Point(BtnFinalizar.Width, 0);


                this.Painel5.Width = this.Width / 3 * 2;
                this.Painel5.Height = this.Height / 7 + 5;
                this.Painel5.Location = new Point(0, this.Height / 4);

                this.Painel3.Width = this.Width / 3;
                this.Painel3.Height = this.Height / 4;
                this.Painel3.Location = new Point((this.Width / 3) * 2, 0);


                this.Painel4.Width = this.Width / 3;
                this.Painel4.Height = this.Height / 4 * 3;
                this.Painel4.Location = new Point((this.Width / 3) * 2, this.Height / 4);

                Painel3.AutoScroll = true;
                Painel4.AutoScroll = true;




                var Menus = new MenusSQL();
                List<MenusSQL> ListaMenu = Tela.ListaMenu(Menus);
                // QtdMenus splits Painel5's width among the menu buttons; with no menus the loop
                // below never runs, so that division is never reached.
                var QtdMenus = ListaMenu.Count();

                var CountPainel = 0;




                // Menus are built only when exactly one open till is found.
                if (caixa != null && caixa.Count == 1)
                {



                    foreach (var item in ListaMenu)
                    {

                        this.BtnFinalizar.Text = "Finalizar Pedido";
                        Button Btn = new Button();
                        Btn.Name = item.Nome + "_" + CountPainel.ToString();
                        Btn.Text = item.Nome;
                        Btn.Tag = "Menu_" + CountPainel.ToString();
                        // Each menu button gets an equal share of the strip less 20 and sits at
                        // its index times its width plus 20. Example: a 1280-wide strip with 4
                        // menus gives buttons 300 wide at x 20, 320, 620 and 920.
                        Btn.Width = Painel5.Width / QtdMenus - 20;
                        Btn.Height = Painel5.Height;
                        Btn.Click += BtnClick;
                        Btn.FlatStyle = FlatStyle.Flat;
                        Btn.FlatAppearance.BorderSize = 0;
                        Painel5.Controls.Add(Btn);
                        var y = Painel5.Height / 2 - Btn.Height / 2;
                        var x = Btn.Width * CountPainel + 20;

                        Btn.Location = new Point(x, y);

                        Btn.Font = new Font(Btn.Font, FontStyle.Bold);

                        // Products are fetched per menu, using the menu's ID.
                        var Lista = Tela.ListaProdutos(new ProdutosSQL()
                        {
                            IDMenu = item.ID
                        });

                        // Each menu gets its own panel filling the lower three fifths of the left
                        // side, named Painel_{index} to match the Menu_{index} tag.
                        Panel Painel = new Panel();
                        Painel.Width = this.Width / 3 * 2;
                        Painel.Height = this.Height / 5 * 3;
                        Painel.Location = new Point(0, this.Height / 5 * 2);
                        Painel.Tag = item.Nome;
                        Painel.Name = "Painel_" + CountPainel.ToString();
                        Painel.AutoScroll = true;
                        this.Controls.Add(Painel);
                        // Paineis starts with ten slots and grows when more menus arrive. The Menu_
                        // branch in BtnClick hides the panels by looping over these same indices.
                        if (CountPainel >= Paineis.Length)
                            Array.Resize(ref Paineis, CountPainel + 1);
                        Paineis[CountPainel] = item.ID;

                        CountPainel++;

                        int x1, y1;

                        var x2 = 0;
                        var y2 = 0;

                        var QtdButonLinhas = 0;
                        var QtdButonColnas = 0;


                        var QtdColunasUsadas = 0;



                        // Product buttons are laid out six per row, as squares one sixth of
                        // Painel5's width less 7.
                        var QtdColunas = 6;

                        foreach (var item2 in Lista)
                        {
                            Button Btn2 = new Button();
                            Btn2.Name = item.Nome + "_" + item2.ID.ToString();
                            Btn2.Text = item2.Nome;
                            Btn2.Font = new Font(new FontFamily("Microsoft Sans Serif"), fr, FontStyle.Bold);
                            Btn2.TextAlign = System.Drawing.ContentAlignment.BottomCenter;



                            Btn2.Tag = "Produto_" + item2.ID.ToString() + "_" + item.ID.ToString();



                            Btn2.Width = Painel5.Width / QtdColunas - 7;
                            Btn2.Height = Btn2.Width;
                            Btn2.Click += BtnClick;

                            Btn2.UseVisualStyleBackColor = false;

                            // A product image is stored as Base64 text and is decoded into the
                            // button picture shown above the product name.
                            if (!string.IsNullOrEmpty(item2.Imagem))
                                Btn2.Image = Image.FromStream(new MemoryStream(Convert.FromBase64String(item2.Imagem)));

                            Btn2.ImageAlign = System.Drawing.ContentAlignment.TopCenter;

                            Btn2.FlatStyle = FlatStyle.Flat;
                            Btn2.FlatAppearance.BorderSize = 1;

                            Painel.Controls.Add(Btn2);


                            x1 = Btn2.Width;
                            y1 = Btn2.Height;

                            // After six buttons the next one starts a new row at column zero.
                            // Example: with 200-pixel buttons, the seventh goes to (0, 200) and
                            // the eighth to (200, 200).
                            if (QtdColunasUsadas == QtdColunas)
                            {
                                QtdColunasUsadas = 0;
                                QtdButonLinhas++;
                                QtdButonColnas = 0;
                                x1 = 0;
                            }


                            x2 = x1 * QtdButonColnas;

                            y2 = y1 * QtdButonLinhas;


                            Btn2.Location = new Point(x2, y2);



                            QtdButonColnas++;
                            QtdColunasUsadas++;







                        }

                        // Each menu panel is hidden once it is built and Painel_0 is then shown
                        // again, so the first menu is the visible one when the loop ends.
                        Painel.Visible = false;
                        Painel.Enabled = true;

                        var PainelBase = this.Controls.Find("Painel_0", true);

                        PainelBase[0].Visible = true;
                    }
                }
                else
                {
                    // With no open till, or with more than one, no menus are built and the main
                    // button shows this message instead.
                    BtnFinalizar.Text = "Caixa Fechado: Por favor abra o caixa.";
                }


            }



        }

        /// <summary>
        /// Opens the till form and closes this one. Nothing here clears Program.ModelTela, so the
        /// order remains in the shared list.
        /// </summary>
        private void BtnFinalizar_Click(object sender, EventArgs e)
        {
            var form = new Caixa();
            form.Show();
            this.Close();
        }

        /// <summary>
        /// Rebuilds the order panel from Program.ModelTela, newest entry first, and recomputes the
        /// total. BtnClick calls it after each change, and the constructor and Load call it too.
        /// </summary>
        public void DesenhaProdutos()
        {

            if (Program.ModelTela == null)
                return;

            // Reversing a copy leaves the shared list in insertion order.
            var list = Program.ModelTela.ToArray().Reverse().ToList();

            // The old rows are passed to Alimentacao.DescartaPedidos before the panel's controls
            // are cleared.
            Alimentacao.DescartaPedidos(Painel4);
            Painel4.Controls.Clear();
            var CountPainel = 0;



            decimal TotalPago = 0;


            foreach (var item in list)
            {


                Panel Painel = new Panel();
                Painel.Width = Painel4.Width - 5;
                // Each row is one fifteenth of Painel4's height, stacked by index. Example: an
                // 810-pixel panel gives 54-pixel rows at y 0, 54 and 108.
                Painel.Height = Painel4.Height / 15;
                Painel.Location = new Point(0, Painel4.Height / 15 * CountPainel);
                Painel.Tag = item.TAG;
                Painel.Name = "Pedido_" + CountPainel.ToString();
                Painel4.Controls.Add(Painel);


                // The total is each line's unit price times its quantity, summed over the lines.
                // Example: 2 x 3.50 plus 1 x 5.00 gives 12.00.
                TotalPago += item.LbPreco * item.qtd;

                Label Lb = new Label();
                Lb.Width = Painel.Width - 240;
                Lb.Height = Painel.Height;
                Lb.Name = "LblProduto";
                Lb.Tag = "1";
                Lb.Text = item.LbText;
                Lb.Font = new Font(new FontFamily("Microsoft Sans Serif"),
                    10, FontStyle.Bold);
                Painel.Controls.Add(Lb);
                Lb.Location = new Point(40, 5);

                Label Lbqtd = new Label();
                Lbqtd.Width = 50;
                Lbqtd.Height = Painel.Height;
                Lbqtd.Name = "LblQtd";
                Lbqtd.Tag = "1";
                Lbqtd.Text = " X" + item.qtd.ToString();
                Lbqtd.Font = new Font(new FontFamily("Microsoft Sans Serif"),
                    10, FontStyle.Bold);
                Painel.Controls.Add(Lbqtd);
                Lbqtd.Location = new Point(250, 5);

                Label LbPreco = new Label();
                LbPreco.Width = 100;
                LbPreco.Height = Painel.Height;
                LbPreco.Name = "LblQtd";
                LbPreco.Tag = "1";
                LbPreco.Text = " R$" + item.LbPreco.ToString();
                LbPreco.Font = new Font(new FontFamily("Microsoft Sans Serif"),
                    10, FontStyle.Bold);
                Painel.Controls.Add(LbPreco);
                LbPreco.Location = new Point(300, 5);


                // The minus button carries Btn_{ID}, which BtnClick uses to find this line and
                // reduce it.
                Button Btn = new Button();
                Btn.Name = "BtnDiminuir";
                Btn.Text = "-";
                Btn.Tag = "Btn_" + item.ID.ToString();
                Btn.Width = 40;
                Btn.Height = 30;
                Btn.Click += BtnClick;
                Btn.UseVisualStyleBackColor = false;

                Btn.FlatStyle = FlatStyle.Flat;
                Btn.FlatAppearance.BorderSize = 0;

                Btn.Image = Image.FromStream(new MemoryStream(Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAABQAAAAUCAYAAACNiR0NAAAACXBIWXMAAA7EAAAOxAGVKw4bAAAABGdBTUEAALGOfPtRkwAAACBjSFJNAAB6JQAAgIMAAPn/AACA6QAAdTAAAOpgAAA6mAAAF2+SX8VGAAAEPklEQVR42hyKsQ2AMBDE/EkRKaShYg6WoGJcOoZgD0SFlCIFOR4qn0+2mjMm0VLiLuXfmI3W++pc3GZg4nvhdD+CtEvaAlxPjAy1klpDXrwCiIUBDQA1hQMVVwMlddHlgIYJAynNf4yMUUDjrwHVtQH5S5HVAAQQE8hFUAwyvBOoaQWQxjAMC9ACGrwEqH4CUC8byAymf/8YAAKI5Rs3NwPQewx/WFhagIrKGEgH+b9YWRn+MDMXgIINIIAYn0tKAv3yP+w3M/NKiJ8ZGf7/+MHwHxgmTMAwZWBiQvP3f4b/X74wMLCwMDACwx/Eh+pL+MHOvhAggJgY/v0TAppeB1f//TsDh7U1g2BDA1gTyHBwdIDA798M/3/9YuArLWXgDglhYADJIcK3mvP7dzGAAGL6y8TkBeRowyWAmliUlBj4iooYRGbNYmAEegdkCNBisKsF29oYBGpqGL6rqjJ8/vSJgRlqGTAMVYFB5w8QQMwF/PygcNODxzIwHH6dOQM2iCc2loFNU5Ph28aNYG8KdXUx8KanM7xaupThDtDCn3//MrAC1bGDfAJyDBPTL4AAYi7i5W0GekkUJekAbf2+ezcDEzCN8SQmMrAqKzNwWFkx8GZmMrxcuJDhVnIyAyPQtaAg+QakWYDqONjYQL5gAQggFmB6k8CIN6CtTLy8DO8bGxn+AV0hUFkJFn4xdy7DrYwMBiZQMgMZAAWvgV4HhTMPO7sIQAAx4UwMoNgD2gyOaShgBiYxJqBl2MDrjx8ZvgAjFCCAWICB+RLoSiEUWVBsAmMQHGZAFz0HRs6vp08Z5IEuZgKG8Y2YGIZ/374xMEFdyQi2/z/D+y9f3gEEEDAxMV4AZSeUdAaMUcGeHgbelBRwmN3JymL4C/Q6KGzlgMlJc/lyhhvACPsPNBQ5nTIzM18GCCBQpABLBMYAmOA/YGzypaUx8JeVgWPzVmoqOCeBIujd/v0MzMCIkACKMQOD4s3WrUDzmCCZAaiXl4NjCkAAMT4XExP5w8p66D/UlaC0xmFqyvBdW5vh0eTJ4NiERcB/oCtBkSQJTDqgIHi3bRsDEzTJsDAy3hPn4LAGCCDGt4KCoHwc/ZONbQks6zEAE/IPoEvf/vnD8BuU6WE5BRokf4FhDBKBheE/oJgYC0saDxPTbIAAApc2rH/+LGX7/XsCqDwDxy4wJrmEhBgkhIUZWIFe/Q/Lr1ALmYEGIRsmxMw8S4yNbTYn0LUAAcTEDnQNBzBGgXQ5UH4iPCxBFoHCS0AAnHD/IRsKybtgzMbGNkuIkbGAESoPEEBMIFdBMTDDMoAkEoD0TbChwMgAGwoMFhaoS8EYEmZ3uIHeZGZiSgfq/Q6zCCCAGL+AykNoFfAZlHCBhgC9JQaUA8W8C1CzLjAMRX8Cw/PNx49vgfwr7MzMe4GFwgagjc9+AB0jDdTDBbQYWOAyAAQYADerlL+qqYM3AAAAAElFTkSuQmCC")));



                Painel.Controls.Add(Btn);

                CountPainel++;
            }

            // Finishing the order is allowed only when the total is not zero.
            if (TotalPago == 0)
            {
                this.BtnFinalizar.Enabled = false;
            }
            else
            {
                this.BtnFinalizar.Enabled = true;
            }



            // The label shows R$ followed by the total in the current culture's format; 0,00 is
            // shown when the total's text is exactly 0.
            this.LblPreco.Text = "R$ " + (TotalPago.ToString() == "0" ? "0,00" : TotalPago.ToString());

        }

        /// <summary>
        /// Opens the settings form and closes this one.
        /// </summary>
        private void BtnOutros_Click(object sender, EventArgs e)
        {
            var form = new Ajustes();
            form.Show();
            this.Close();
        }

        private void Form1_Load_1(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Uploads each pending order with its products and payments, then asks the service which
        /// orders it holds and marks those IDs as synced. The same post-then-confirm pass follows
        /// for till records. Any exception ends the tick without a message, and the remaining steps
        /// wait for the next tick.
        /// </summary>
        private void TimerEnvioDados_Tick(object sender, EventArgs e)
        {
            try
            {

                var pedidos = ServiceSincronizacao.ListarPedidos(new PedidosSQL());

                var conexao = new Envios();
                string result;


                foreach (var pedido in pedidos)
                {
                    var SendModel = new ModelSinc
                    {
                        ID = pedido.ID,
                        DataHora = pedido.DataHora,
                        IdUsuario = pedido.IdUsuario,
                        Produtos = ServiceSincronizacao.ListarProdutosPendentes(pedido.ID),
                        Pagamentos = ServiceSincronizacao.ListaPagamentosPendentes(pedido.ID)
                    };

                    var Json = Newtonsoft.Json.JsonConvert.SerializeObject(SendModel);
                    // Envios receives the JSON body together with the order ID and the name of the
                    // remote method.
                    conexao.EnviaPost(Json, pedido.ID, "SendDadosPDVOffPedidos");

                }

                var Chave = ConfigurationManager.AppSettings["ChaveUrl"];
                var IdLoja = ConfigurationManager.AppSettings["IdLoja"];
                var Url = ConfigurationManager.AppSettings["Url"];
                // The key and store ID from configuration are sent as query parameters on a GET
                // request.
                var httpWebRequest = WebRequest.CreateHttp(Url + "/api_galletec.php?metodo=GetDadosPDVOffPedidos" + "&api_key=" + Chave + "&id_loja=" + IdLoja);
                httpWebRequest.Method = "GET";
                httpWebRequest.UserAgent = "RequisicaoWebDemo";

                WebResponse webResponse = httpWebRequest.GetResponse();
                Stream dataStream = webResponse.GetResponseStream();
                StreamReader streamReader = new StreamReader(dataStream, Encoding.UTF8);
                result = streamReader.ReadToEnd();
                dataStream.Close();
                webResponse.Close();



                var api = Newtonsoft.Json.JsonConvert.DeserializeObject<ModelRecebimentoIds>(result.ToString());




                if (api != null)
                {
                    // Confirmed order IDs are joined with commas; for example, orders 7, 9 and 12
                    // become 7,9,12.
                    string listId = string.Join(",", api.Pedidos.Select(x => x.IDPedido));

                    ServiceSincronizacao.ConfirmaSincronismo(listId);

                }




                // Till records are posted as one JSON array, with 0 passed in place of an order
                // ID.
                var list = caixaService.ListaDadosCaixa(new CaixaSQL());
                if (list.Count > 0)
                {
                    var SendModel = list;

                    var Json = Newtonsoft.Json.JsonConvert.SerializeObject(SendModel);
                    conexao.EnviaPost(Json, 0, "SendDadosPDVOffCaixa");
                }



                httpWebRequest = WebRequest.CreateHttp(Url + "/api_galletec.php?metodo=GetDadosPDVOffCaixa" + "&api_key=" + Chave + "&id_loja=" + IdLoja);
                httpWebRequest.Method = "GET";
                httpWebRequest.UserAgent = "RequisicaoWebDemo";

                webResponse = httpWebRequest.GetResponse();
                dataStream = webResponse.GetResponseStream();
                streamReader = new StreamReader(dataStream, Encoding.UTF8);
                result = streamReader.ReadToEnd();
                dataStream.Close();
                webResponse.Close();



                var api2 = Newtonsoft.Json.JsonConvert.DeserializeObject<Sincronismo>(result.ToString());

                // The tills the service reports are marked as synced, so they are not posted again.
                if (api2 != null)
                {
                    ServiceSincronizacao.ConfirmaSincronismoCaixas(string.Join(",", api2.Caixas.Select(x => x.IDCaixa)));
                }






            }
            catch (Exception)
            {

            }


        }

        private void Painel5_Paint(object sender, PaintEventArgs e)
        {

        }

        private void Painel4_Paint(object sender, PaintEventArgs e)
        {

        }

        /// <summary>
        /// Owns the timer, so Dispose releases it together with the form.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private Panel Painel1;
        private Panel Painel3;
        private Panel Painel4;
        private Panel Painel5;
        private Label LblPreco;
        private Button BtnFinalizar;
        private Button BtnOutros;
        private Timer TimerEnvioDados;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the fixed controls at designer sizes for an 800x450 window; SizeChanged later
        /// resizes them. The icon is read from the resources of Alimentacao, and the form opens
        /// maximized with no border.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Alimentacao));
            this.Painel1 = new Panel();
            this.BtnOutros = new Button();
            this.BtnFinalizar = new Button();
            this.Painel4 = new Panel();
            this.Painel3 = new Panel();
            this.LblPreco = new Label();
            this.Painel5 = new Panel();
            this.TimerEnvioDados = new Timer(this.components);
            this.Painel1.SuspendLayout();
            this.Painel3.SuspendLayout();
            this.SuspendLayout();

            this.Painel1.BackColor = Color.Transparent;
            this.Painel1.BorderStyle = BorderStyle.FixedSingle;
            this.Painel1.Controls.Add(this.BtnOutros);
            this.Painel1.Controls.Add(this.BtnFinalizar);
            this.Painel1.Location = new Point(3, 4);
            this.Painel1.Name = "Painel1";
            this.Painel1.Size = new Size(480, 100);
            this.Painel1.TabIndex = 0;

            this.BtnOutros.BackColor = Color.Transparent;
            this.BtnOutros.FlatAppearance.BorderSize = 0;
            this.BtnOutros.FlatStyle = FlatStyle.Flat;
            this.BtnOutros.Font = new Font("Microsoft Sans Serif", 27F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.BtnOutros.Location = new Point(341, 7);
            this.BtnOutros.Name = "BtnOutros";
            this.BtnOutros.Size = new Size(124, 77);
            this.BtnOutros.TabIndex = 1;
            this.BtnOutros.Text = "Outros";
            this.BtnOutros.UseVisualStyleBackColor = false;
            this.BtnOutros.Click += new EventHandler(this.BtnOutros_Click);

            this.BtnFinalizar.Enabled = false;
            this.BtnFinalizar.FlatAppearance.BorderSize = 0;
            this.BtnFinalizar.FlatStyle = FlatStyle.Flat;
            this.BtnFinalizar.Font = new Font("Microsoft Sans Serif", 27.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.BtnFinalizar.Location = new Point(12, 7);
            this.BtnFinalizar.Name = "BtnFinalizar";
            this.BtnFinalizar.Size = new Size(319, 78);
            this.BtnFinalizar.TabIndex = 0;
            this.BtnFinalizar.Text = "Finalizar Pedido";
            this.BtnFinalizar.UseVisualStyleBackColor = false;
            this.BtnFinalizar.Click += new EventHandler(this.BtnFinalizar_Click);

            this.Painel4.AutoScroll = true;
            this.Painel4.BackColor = Color.Transparent;
            this.Painel4.BorderStyle = BorderStyle.FixedSingle;
            this.Painel4.Location = new Point(483, 104);
            this.Painel4.Name = "Painel4";
            this.Painel4.Size = new Size(316, 347);
            this.Painel4.TabIndex = 2;
            this.Painel4.Paint += new PaintEventHandler(this.Painel4_Paint);

            this.Painel3.BackColor = Color.Transparent;
            this.Painel3.BorderStyle = BorderStyle.FixedSingle;
            this.Painel3.Controls.Add(this.LblPreco);
            this.Painel3.Location = new Point(483, 4);
            this.Painel3.Name = "Painel3";
            this.Painel3.Size = new Size(316, 100);
            this.Painel3.TabIndex = 1;

            this.LblPreco.AutoSize = true;
            this.LblPreco.BackColor = Color.Transparent;
            this.LblPreco.Font = new Font("Microsoft Sans Serif", 48F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.LblPreco.Location = new Point(121, 13);
            this.LblPreco.Name = "LblPreco";
            this.LblPreco.Size = new Size(162, 73);
            this.LblPreco.TabIndex = 0;
            this.LblPreco.Text = "0,00";

            this.Painel5.BackColor = Color.Transparent;
            this.Painel5.BorderStyle = BorderStyle.FixedSingle;
            this.Painel5.Location = new Point(3, 104);
            this.Painel5.Name = "Painel5";
            this.Painel5.Size = new Size(480, 100);
            this.Painel5.TabIndex = 3;
            this.Painel5.Paint += new PaintEventHandler(this.Painel5_Paint);

            this.TimerEnvioDados.Interval = 10000;
            this.TimerEnvioDados.Tick += new EventHandler(this.TimerEnvioDados_Tick);

            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.ControlLightLight;
            this.ClientSize = new Size(800, 450);
            this.Controls.Add(this.Painel5);
            this.Controls.Add(this.Painel4);
            this.Controls.Add(this.Painel3);
            this.Controls.Add(this.Painel1);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Mercado";
            this.WindowState = FormWindowState.Maximized;
            this.Load += new EventHandler(this.Form1_Load);
            this.SizeChanged += new EventHandler(this.Form1_SizeChanged);
            this.Painel1.ResumeLayout(false);
            this.Painel3.ResumeLayout(false);
            this.Painel3.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
