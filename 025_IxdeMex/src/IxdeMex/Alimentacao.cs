/*
 * Runs a touch sales screen where menu buttons switch between grids of product buttons and each
 * product press adds to an order list shown at the right with its total. The order lives in the
 * shared Program.ModelTela list: BtnClick changes it according to the clicked button's Tag prefix
 * (Menu_, Produto_ or Btn_) and then calls DesenhaProdutos to rebuild the order rows and the price
 * label from it. The panels, menu buttons and product grids are built once, inside
 * Form1_SizeChanged, and only when exactly one register is open. A timer started in Form1_Load
 * pushes pending orders and register records to a web API and marks as synchronized the IDs the
 * server returns.
 */
using OpenAC.Net.Sat.Demo;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Forms;
using QUARANIA.CrossCutting;
using QUARANIA.DAO.Model;
using QUARANIA.Service;
using IxdeMex;
using IxdeMex.Models;

namespace IxdeMex
{
    public partial class Alimentacao : Form
    {
        int Pedido;
        /// <summary>
        /// Counts SizeChanged events. The layout and the menu and product controls are built only
        /// on the fourth event (or when the form is shown before it), so they are created once;
        /// every other event only queries the register and fonts and bumps this counter.
        /// </summary>
        private int passou = 0;
        private readonly TelaService Tela = new TelaService();
        /// <summary>
        /// Maps a panel index to its menu ID. It starts with ten slots and grows when more menus
        /// arrive; the hide loop in BtnClick visits the same indices.
        /// </summary>
        private int[] Paineis = new int[10];

        SincronizacaoService ServiceSincronizacao = new SincronizacaoService();
        AjustesDiversosService AjustesDiversos = new AjustesDiversosService();
        CaixaService caixaService = new CaixaService();
        /// <summary>
        /// Shows the login dialog modally when no user name is set; the call blocks until that
        /// dialog closes.
        /// </summary>
        public void Logoff()
        {
            if (Program.UsuarioLogado.nome == null)
            {
                using (PDVAlimentacao pdvEntrada = new PDVAlimentacao())
                {
                    pdvEntrada.ShowDialog();
                }
            }
        }
        /// <summary>
        /// Builds the designer controls first, so that DesenhaProdutos can read Painel4's size,
        /// then asks for a login when no user is set, and then draws any order already in
        /// Program.ModelTela.
        /// </summary>
        public Alimentacao()
        {
            InitializeComponent();

            if (Program.UsuarioLogado.nome == null)
            {
                using (PDVAlimentacao pdvEntrada = new PDVAlimentacao())
                {
                    pdvEntrada.ShowDialog();
                }
            }

            DesenhaProdutos();
        }

        /// <summary>
        /// Builds the form and draws the current order without checking for a logged user.
        /// </summary>
        public Alimentacao(ModelUsuarioLogado Itens)
        {
            InitializeComponent();
            DesenhaProdutos();
        }

        /// <summary>
        /// Dispatches on the clicked button's Tag. "Btn_&lt;id&gt;" is a row's minus button,
        /// "Menu_&lt;index&gt;" a menu button, and "Produto_&lt;productId&gt;_&lt;menuId&gt;" a
        /// product button, so conf[1] is always the ID or index the branch needs.
        /// </summary>
        private void BtnClick(object sender, EventArgs e)
        {
            
            Button btn = sender as Button;

            if (btn.Tag.ToString().Contains("Btn_"))
            {
                string[] conf = btn.Tag.ToString().Split('_');
                int IdProduto = Convert.ToInt32(conf[1]);

                // A changed item is removed and added again, so it moves to the end of the list;
                // DesenhaProdutos draws the list reversed, which puts that item at the top. For
                // example, with [A, B] a press on A's minus leaves [B, A], drawn as A then B.
                var Produto = Program.ModelTela.ToList().Find(x => x.ID == IdProduto);
                Program.ModelTela.Remove(Produto);

                // At quantity 1 the item has already been removed and is not added back, so its
                // row vanishes on redraw.
                if(Produto.qtd == 1)
                {
                    DesenhaProdutos();
                }
                else
                {
                   
                    Produto.qtd = Produto.qtd - 1;                   
                 

                    Program.ModelTela.Add(Produto);
                    DesenhaProdutos();
                }

            }


            if (btn.Tag.ToString().Contains("Menu_"))
            {
                string[] conf = btn.Tag.ToString().Split('_');
                var Pnl = Controls.Find("Painel_" + conf[1], true);

                // Hides every panel named Painel_0 up to Painel_<Paineis.Length-1>. Paineis starts
                // with ten slots, so with three menus the indices 3 to 9 find no control; reading
                // [0] of the empty array throws, and the catch skips that index.
                for (int i = 0; i < Paineis.Length; i++)
                {
                    var Pnl1 = Controls.Find("Painel_" + i.ToString(), true);
                    try
                    {
                        Pnl1[0].Visible = false;
                    }
                    catch (Exception)
                    {
                    }
                }

                Pnl[0].Visible = true;
            }


            // A product already in the order gets its quantity raised by one and moves to the top;
            // an unknown one is read from the database and added with quantity 1.
            if (btn.Tag.ToString().Contains("Produto_"))
            {
                string[] conf = btn.Tag.ToString().Split('_');

                int converte;

                converte = Pedido + 1;

                int IdProduto = Convert.ToInt32(conf[1]);
                if (Program.ModelTela != null)
                {
                    var Produto = Program.ModelTela.ToList().Find(x => x.ID == IdProduto);

                    if (Produto != null)
                    {
                        Program.ModelTela.Remove(Produto);                        
                        Produto.qtd = Produto.qtd + 1;                      

                        Program.ModelTela.Add(Produto);
                        DesenhaProdutos();
                    }
                    else
                    {
                        ProdutosSQL prod = Tela.CapturaProduto(Convert.ToInt32(conf[1]));
                        ProdutosTela p = new ProdutosTela();
                        p.ID = prod.ID;
                        // Places the new order item by the order counter and Painel4's height,
                        // though DesenhaProdutos places rows by their own position in the list.
                        p.LOCATION = Painel4.Height / 10 * Pedido - 1;
                        p.TAG = btn.Tag.ToString();
                        p.NAME = "Pedido_" + Pedido.ToString();
                        p.LbWidth = Painel4.Width - 40;
                        p.LbName = "LblProduto";
                        p.LbTag = "1";
                        p.LbText = prod.Nome.Trim();
                        p.LbPreco = prod.Preco;
                        p.qtd = 1;
                        // The fiscal coupon's item takes the back office's code and the NCM.
                        var cadastro = new ProdutosService().GetById(prod.ID);
                        p.IdExterno = cadastro.IdExterno.ToString();
                        p.NCM = cadastro.NCM;

                        Program.ModelTela.Add(p);
                        DesenhaProdutos();
                    }
                }
                else
                {
                    // The first product of a session creates the shared list, which makes
                    // DesenhaProdutos draw from then on.
                    Program.ModelTela = new List<ProdutosTela>();
                    var prod = Tela.CapturaProduto(Convert.ToInt32(conf[1]));
                    ProdutosTela p = new ProdutosTela();
                    p.ID = prod.ID;
                    p.LOCATION = Painel4.Height / 10 * Pedido - 1;
                    p.TAG = btn.Tag.ToString();
                    p.NAME = "Pedido_" + Pedido.ToString();
                    p.LbWidth = Painel4.Width - 40;
                    p.LbName = "LblProduto";
                    p.LbTag = "1";
                    p.LbText = prod.Nome.Trim();
                    p.LbPreco = prod.Preco;
                    p.qtd = 1;

                    Program.ModelTela.Add(p);
                    DesenhaProdutos();
                }

            }
        }

        private void Form1_Load(object sender, EventArgs e)
        {


            // The Timer setting is the tick interval in milliseconds and must hold a positive
            // integer; a missing key converts to 0, which the timer's Interval refuses with an
            // exception.
            var tm = ConfigurationManager.AppSettings["Timer"];
            TimerEnvioDados.Interval = Convert.ToInt32(tm);
            TimerEnvioDados.Start();
            // Where fewer than four SizeChanged come before the form shows (Mono, no window
            // manager), the screen is built once it is shown.
            Shown += (s, a) => { if (passou < 4) { passou = 3; Form1_SizeChanged(s, a); } };



            // Centres the price label inside Painel3; x holds the vertical offset and y the
            // horizontal one, and they are passed to Point in that swapped order.
            int x = Painel3.Height / 2 - LblPreco.Height / 2;
            int y = Painel3.Width / 2 - LblPreco.Width / 2;
            LblPreco.Location = new Point(y, x);

            DesenhaProdutos();
        }

        private void button1_Click_1(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Builds the screen on the fourth call only. The register and font queries run on every
        /// call. For example, a 1200 x 900 form gives Painel1 800 x 225, BtnFinalizar 600 wide,
        /// BtnOutros 200 wide at x 600, Painel5 800 x 133 at y 225, Painel3 400 x 225 at x 800, and
        /// Painel4 400 x 675 at (800, 225).
        /// </summary>
        public void Form1_SizeChanged(object sender, EventArgs e)
        {
            // Finds the registers that have been opened but not closed; the menus are built only
            // when exactly one is found.
            var caixa = caixaService.Find(" IdUsuarioAbertura IS NOT NULL and IdUsuarioFechamento IS NULL ");
            // FontProdutos from the stored settings sets the point size used for every product
            // button's text.
            var tm = AjustesDiversos.RetornaFonts(new AjustesIniciaisSQL());
            int FontProdutos= tm.FontProdutos;
            passou++;
            if (passou == 4)
            {
                Painel1.Width = (this.Width / 3) * 2;
                Painel1.Height = this.Height / 4;
                Painel1.Location = new Point(0, 0);

                BtnFinalizar.Width = (Painel1.Width / 4) * 3;
                BtnFinalizar.Height = Painel1.Height;
                BtnFinalizar.Location = new Point(0, 0);


                BtnOutros.Width = (Painel1.Width / 4);
                BtnOutros.Height = Painel1.Height;
                BtnOutros.Location = new Point(BtnFinalizar.Width, 0);




                Painel5.Width = (this.Width / 3) * 2;
                // For a 900-pixel form this gives 900 / 7 + 5 = 133, so the menu strip spans y 225
                // to 358, just above the product panels that start at y 360.
                Painel5.Height = (this.Height / 7) + 5;
                Painel5.Location = new Point(0, this.Height / 4);


                Painel3.Width = this.Width / 3;
                Painel3.Height = this.Height / 4;
                Painel3.Location = new Point((this.Width / 3) * 2, 0);


                Painel4.Width = this.Width / 3;
                Painel4.Height = (this.Height / 4) * 3;
                Painel4.Location = new Point((this.Width / 3) * 2, (this.Height / 4));
                Painel3.AutoScroll = true;
                Painel4.AutoScroll = true;

                MenusSQL mn = new MenusSQL();

                List<MenusSQL> Menus = Tela.ListaMenu(mn);

                int TotalMenus = (Menus.Count());


                int j = 0;

                // With no open register, or with more than one, no menus or product panels are
                // created and BtnFinalizar shows the closed-register message.
                if (caixa != null && caixa.Count == 1)
                {
                    foreach (MenusSQL item in Menus)
                    {
                        BtnFinalizar.Text = "Finalizar Pedido";
                        Button btnMenu = new Button();

                        btnMenu.Name = item.Nome + "_" + j.ToString();
                        btnMenu.Text = item.Nome;
                        // The Tag index j matches the Painel_j name given to this menu's product
                        // panel, which is how BtnClick finds the panel to show.
                        btnMenu.Tag = "Menu_" + j.ToString();

                        // Menu buttons share Painel5's width evenly less a 20-pixel gap: four
                        // menus across an 800-pixel strip give 180-pixel buttons at x 20, 200, 380
                        // and 560. With no menus the loop never runs, so TotalMenus is never a
                        // divisor of zero.
                        btnMenu.Width = (Painel5.Width / TotalMenus) - 20;
                        btnMenu.Height = Painel5.Height;
                        btnMenu.Click += new System.EventHandler(BtnClick);
                        btnMenu.FlatStyle = FlatStyle.Flat;
                        btnMenu.FlatAppearance.BorderSize = 0;


                        Painel5.Controls.Add(btnMenu);


                        int y = Painel5.Height / 2 - btnMenu.Height / 2;
                        int x = btnMenu.Width * j + 20;
                        btnMenu.Location = new Point(x, y);

                        btnMenu.Font = new Font(btnMenu.Font, FontStyle.Bold);





                        List<ProdutosSQL> Produtos = Tela.ListaProdutos(new ProdutosSQL() { IDMenu = item.ID });
                        Panel Painel = new Panel();
                        Painel.Width = this.Width / 3 * 2;
                        // For a 900-pixel form each product panel is 800 x 540 at y 360, filling
                        // the space under the menu strip.
                        Painel.Height = this.Height / 5 * 3;
                        Painel.Location = new Point(0, this.Height / 5 * 2);
                        Painel.Tag = item.Nome;
                        Painel.Name = "Painel_" + j.ToString();

                        Painel.AutoScroll = true;


                        this.Controls.Add(Painel);

                        // Grows the map by one slot when the menu index reaches its length, so an
                        // eleventh menu at j = 10 gets slot 10.
                        if (j >= Paineis.Length)
                            Array.Resize(ref Paineis, j + 1);
                        Paineis[j] = item.ID;

                        j++;

                        int wt;
                        int ht;

                        int VarX = 0;
                        int VarY = 0;

                        int memX = 0;
                        int memY = 0;

                        int btnperrow = 0;
                        // Six product buttons per row; each is a square of Painel5.Width / 6 - 7
                        // pixels, so 126 x 126 on an 800-pixel panel.
                        int btnprw = 6;

                        foreach (ProdutosSQL prd in Produtos)
                        {
                            Button btnProduto = new Button();
                            btnProduto.Name = item.Nome + "_" + prd.ID.ToString();
                            btnProduto.Text = prd.Nome;

                            // Each product button gets its own Font object with the configured
                            // size.
                            btnProduto.Font = new Font(new FontFamily("Microsoft Sans Serif"), FontProdutos, FontStyle.Bold);
                            btnProduto.TextAlign = ContentAlignment.BottomCenter;
                            // Carries the product ID second and the menu ID third; BtnClick reads
                            // only the product ID.
                            btnProduto.Tag = "Produto_" + prd.ID.ToString() + "_" + item.ID.ToString();
                            btnProduto.Width = (Painel5.Width / btnprw) - 7;
                            btnProduto.Height = btnProduto.Width;
                            btnProduto.Click += new System.EventHandler(BtnClick);
                            btnProduto.UseVisualStyleBackColor = false;

                            // Product images are stored as base64 text in the Imagem field and
                            // decoded here; a product with no image gets a text-only button.
                            if (!string.IsNullOrEmpty(prd.Imagem))
                            {
                                btnProduto.Image = Image.FromStream(new System.IO.MemoryStream(Convert.FromBase64String(prd.Imagem)));
                            }

                            btnProduto.ImageAlign = ContentAlignment.TopCenter;

                            btnProduto.FlatStyle = FlatStyle.Flat;
                            btnProduto.FlatAppearance.BorderSize = 1;



                            Painel.Controls.Add(btnProduto);

                            wt = btnProduto.Width;
                            ht = btnProduto.Height;

                            // After six buttons in a row the next one starts a new row: the
                            // seventh of 126-pixel buttons lands at (0, 126), the eighth at (126,
                            // 126). Buttons touch, with no gap.
                            if (btnperrow == btnprw)
                            {
                                btnperrow = 0;
                                VarY++;
                                VarX = 0;
                                wt = 0;
                            }



                            memX = wt * VarX;
                            memY = ht * VarY;

                            btnProduto.Location = new Point(memX, memY);

                            VarX++;
                            btnperrow++;
                        }
                        // Each menu's panel starts hidden; BtnClick shows one at a time.
                        Painel.Visible = false;
                        Painel.Enabled = true;

                        // Runs after each menu's panel is added, so the first menu's panel,
                        // Painel_0, is the one visible when the screen appears.
                        var PnlInicial = Controls.Find("Painel_0", true);
                        PnlInicial[0].Visible = true;
                    }
                }
                else
                {
                    BtnFinalizar.Text = "Caixa Fechado: Por favor abra o caixa.";
                }

            }
        }

        /// <summary>
        /// Opens the register form and only hides this one, so this form and its sync timer stay
        /// alive.
        /// </summary>
        private void BtnFinalizar_Click(object sender, EventArgs e)
        {
            Caixa caixa = new Caixa();
            caixa.Show();
            this.Hide();

        }

        /// <summary>
        /// Disposes the order rows drawn in the panel, with the fonts and images they were given,
        /// before the panel is drawn again.
        /// </summary>
        internal static void DescartaPedidos(Control painel)
        {
            // Iterates over a copy, because disposing a child control removes it from the panel's
            // Controls collection while it is being walked.
            foreach (Control pedido in painel.Controls.Cast<Control>().ToList())
            {
                // Gathers the button images and label fonts before the row is disposed, then
                // disposes them afterwards.
                var recursos = pedido.Controls.Cast<Control>()
                    .Select(c => c is Button ? (IDisposable)((Button)c).Image : (c is Label ? c.Font : null))
                    .Where(r => r != null).ToList();
                pedido.Dispose();
                recursos.ForEach(r => r.Dispose());
            }
        }

        /// <summary>
        /// Rebuilds the order panel from Program.ModelTela and recomputes the total; while the list
        /// is null nothing is drawn and the price label keeps its last text.
        /// </summary>
        public void DesenhaProdutos()
        {
            if (Program.ModelTela == null)
            {
            }
            else
            {
                // Reverses a copy of the list so the most recently added or changed item is drawn
                // in the top row.
                var ListaProdutos = Program.ModelTela.ToArray().Reverse().ToList();

                DescartaPedidos(Painel4);
                Painel4.Controls.Clear();

                int j = 0;

                decimal Preco = 0;
                
                foreach (var p in ListaProdutos)
                {
                     
                    Panel Pnl = new Panel();
                    Pnl.Width = Painel4.Width - 5;
                    // Each row is a fifteenth of Painel4's height: on a 675-pixel panel rows are
                    // 45 pixels tall, and row j starts at y 45 * j.
                    Pnl.Height = Painel4.Height / 15;
                    Pnl.Location = new Point(0, (Painel4.Height / 15) * j);
                    Pnl.Tag = p.TAG;
                    Pnl.Name = "Pedido_" + j.ToString();
                    Painel4.Controls.Add(Pnl);

                    // The total sums unit price times quantity, for example 12.50 x 2 plus 4.00 x
                    // 1 gives 29.00, while the row itself shows only the unit price.
                    Preco += p.LbPreco * p.qtd;
                    


                    Label label = new Label();
                    label.Width = Pnl.Width - 240;
                    label.Height = Pnl.Height;
                    label.Name = "LblProduto";
                    label.Tag = "1";
                    label.Text = p.LbText;
                    label.Font = new Font(new FontFamily("Microsoft Sans Serif"), 10, FontStyle.Bold);
                    Pnl.Controls.Add(label);
                    label.Location = new Point(40, 5);

                    Label label2 = new Label();
                    label2.Width = 50;
                    label2.Height = Pnl.Height;
                    label2.Name = "LblQtd";
                    label2.Tag = "1";
                    label2.Text = " X" + p.qtd.ToString();
                    label2.Font = new Font(new FontFamily("Microsoft Sans Serif"), 10, FontStyle.Bold);
                    Pnl.Controls.Add(label2);
                    label2.Location = new Point(250, 5);


                    Label label3 = new Label();
                    label3.Width = 100;
                    label3.Height = Pnl.Height;
                    label3.Name = "LblQtd";
                    label3.Tag = "1";
                    label3.Text = " R$" + p.LbPreco.ToString();
                    label3.Font = new Font(new FontFamily("Microsoft Sans Serif"), 10, FontStyle.Bold);
                    Pnl.Controls.Add(label3);
                    label3.Location = new Point(300, 5);


                    Button MenosBtn = new Button();
                    MenosBtn.Name = "BtnDiminuir";
                    MenosBtn.Text = "-";
                    // The minus button carries the item ID, so BtnClick's Btn_ branch can find the
                    // item and lower its quantity.
                    MenosBtn.Tag = "Btn_" + p.ID;
                    MenosBtn.Width = 40;
                    MenosBtn.Height = 30;
                    MenosBtn.Click += new System.EventHandler(BtnClick);
                    MenosBtn.UseVisualStyleBackColor = false;
                    MenosBtn.FlatStyle = FlatStyle.Flat;
                    MenosBtn.FlatAppearance.BorderSize = 0;
                    
                        // Each row decodes its own copy of the embedded picture, which
                        // DescartaPedidos disposes with the row on the next redraw.
                        MenosBtn.Image =  Image.FromStream(new System.IO.MemoryStream(Convert
                            .FromBase64String("iVBORw0KGgoAAAANSUhEUgAAABQAAAAUCAYAAACNiR0NAAAACXBIWXMAAA7EAAAOxAGVKw4bAAAABGdBTUEAALGOfPtRkwAAACBjSFJNAAB6JQAAgIMAAPn/AACA6QAAdTAAAOpgAAA6mAAAF2+SX8VGAAAEPklEQVR42hyKsQ2AMBDE/EkRKaShYg6WoGJcOoZgD0SFlCIFOR4qn0+2mjMm0VLiLuXfmI3W++pc3GZg4nvhdD+CtEvaAlxPjAy1klpDXrwCiIUBDQA1hQMVVwMlddHlgIYJAynNf4yMUUDjrwHVtQH5S5HVAAQQE8hFUAwyvBOoaQWQxjAMC9ACGrwEqH4CUC8byAymf/8YAAKI5Rs3NwPQewx/WFhagIrKGEgH+b9YWRn+MDMXgIINIIAYn0tKAv3yP+w3M/NKiJ8ZGf7/+MHwHxgmTMAwZWBiQvP3f4b/X74wMLCwMDACwx/Eh+pL+MHOvhAggJgY/v0TAppeB1f//TsDh7U1g2BDA1gTyHBwdIDA798M/3/9YuArLWXgDglhYADJIcK3mvP7dzGAAGL6y8TkBeRowyWAmliUlBj4iooYRGbNYmAEegdkCNBisKsF29oYBGpqGL6rqjJ8/vSJgRlqGTAMVYFB5w8QQMwF/PygcNODxzIwHH6dOQM2iCc2loFNU5Ph28aNYG8KdXUx8KanM7xaupThDtDCn3//MrAC1bGDfAJyDBPTL4AAYi7i5W0GekkUJekAbf2+ezcDEzCN8SQmMrAqKzNwWFkx8GZmMrxcuJDhVnIyAyPQtaAg+QakWYDqONjYQL5gAQggFmB6k8CIN6CtTLy8DO8bGxn+AV0hUFkJFn4xdy7DrYwMBiZQMgMZAAWvgV4HhTMPO7sIQAAx4UwMoNgD2gyOaShgBiYxJqBl2MDrjx8ZvgAjFCCAWICB+RLoSiEUWVBsAmMQHGZAFz0HRs6vp08Z5IEuZgKG8Y2YGIZ/374xMEFdyQi2/z/D+y9f3gEEEDAxMV4AZSeUdAaMUcGeHgbelBRwmN3JymL4C/Q6KGzlgMlJc/lyhhvACPsPNBQ5nTIzM18GCCBQpABLBMYAmOA/YGzypaUx8JeVgWPzVmoqOCeBIujd/v0MzMCIkACKMQOD4s3WrUDzmCCZAaiXl4NjCkAAMT4XExP5w8p66D/UlaC0xmFqyvBdW5vh0eTJ4NiERcB/oCtBkSQJTDqgIHi3bRsDEzTJsDAy3hPn4LAGCCDGt4KCoHwc/ZONbQks6zEAE/IPoEvf/vnD8BuU6WE5BRokf4FhDBKBheE/oJgYC0saDxPTbIAAApc2rH/+LGX7/XsCqDwDxy4wJrmEhBgkhIUZWIFe/Q/Lr1ALmYEGIRsmxMw8S4yNbTYn0LUAAcTEDnQNBzBGgXQ5UH4iPCxBFoHCS0AAnHD/IRsKybtgzMbGNkuIkbGAESoPEEBMIFdBMTDDMoAkEoD0TbChwMgAGwoMFhaoS8EYEmZ3uIHeZGZiSgfq/Q6zCCCAGL+AykNoFfAZlHCBhgC9JQaUA8W8C1CzLjAMRX8Cw/PNx49vgfwr7MzMe4GFwgagjc9+AB0jDdTDBbQYWOAyAAQYADerlL+qqYM3AAAAAElFTkSuQmCC"))); 
                    Pnl.Controls.Add(MenosBtn);

                    j++;
                }


                // Finishing the order is possible only while the total is not zero.
                if (Preco == 0)
                {
                    BtnFinalizar.Enabled = false;
                }
                else
                {
                    BtnFinalizar.Enabled = true;
                }

                // An empty order shows "R$ 0,00"; any other total uses the decimal's own text in
                // the current culture.
                LblPreco.Text = "R$ " + ((Preco.ToString() == "0") ? "0,00" : Preco.ToString());
            }

        }

        /// <summary>
        /// Opens the settings form and hides this one, again without closing it.
        /// </summary>
        private void BtnOutros_Click(object sender, EventArgs e)
        {
            Ajustes ajustes = new Ajustes();
            ajustes.Show();
            this.Hide();
        }

        private void Form1_Load_1(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Runs four sync steps in order: posts every pending order with its items and payments,
        /// reads the order IDs the server has received and marks them synchronized, posts any
        /// pending register records, then reads the received register IDs and marks those. Any
        /// exception silently ends the tick, leaving the failed step and the ones after it for the
        /// next tick.
        /// </summary>
        private void TimerEnvioDados_Tick(object sender, EventArgs e)
        {
            try
            {
                var lista = ServiceSincronizacao.ListarPedidos(new PedidosSQL());
                var envio = new Envios();

                foreach (var item in lista)
                {
                    ModelSinc sinc = new ModelSinc();
                    sinc.ID = item.ID;                   
                    sinc.DataHora = item.DataHora;
                    sinc.IdUsuario = item.IdUsuario;
                    sinc.Produtos = ServiceSincronizacao.ListarProdutosPendentes(item.ID);
                    sinc.Pagamentos = ServiceSincronizacao.ListaPagamentosPendentes(item.ID);

                    // One JSON object per order, posted with the order's ID to the
                    // SendDadosPDVOffPedidos method.
                    var teste = Newtonsoft.Json.JsonConvert.SerializeObject(sinc);

                    envio.EnviaPost(teste, item.ID, "SendDadosPDVOffPedidos");
                }

                var chave = ConfigurationManager.AppSettings["ChaveUrl"];
                var loja = ConfigurationManager.AppSettings["IdLoja"];
                var url = ConfigurationManager.AppSettings["Url"];

                // The store ID and API key travel as query-string parameters on a GET to the
                // configured base URL.
                var request = HttpWebRequest.CreateHttp(url + "/api_galletec.php?metodo=GetDadosPDVOffPedidos&api_key=" + chave + "&id_loja=" + loja);
                request.Method = "GET";
                request.UserAgent = "RequisicaoWebDemo";

                var resposta = request.GetResponse();

                var streamDados = resposta.GetResponseStream();
                var leitor = new System.IO.StreamReader(streamDados, Encoding.UTF8);
                var varResposta = leitor.ReadToEnd();

                streamDados.Close();
                resposta.Close();

                var DadosRecebidosJson = Newtonsoft.Json.JsonConvert.DeserializeObject<ModelRecebimentoIds>(varResposta.ToString());

                if (DadosRecebidosJson != null)
                {
                    // Joins the returned order IDs with commas, so IDs 3, 7 and 9 become "3,7,9"
                    // for the confirmation update.
                    var IdsRetorno = String.Join(",", DadosRecebidosJson.Pedidos.Select(x => x.IDPedido));
                    ServiceSincronizacao.ConfirmaSincronismo(IdsRetorno);
                }

                #region CaixaOFFLine
                var ListaDados = caixaService.ListaDadosCaixa(new CaixaSQL());
                if (ListaDados.Count > 0)
                {
                    // All pending register records go in a single JSON array, posted with ID 0.
                    var enviojson = Newtonsoft.Json.JsonConvert.SerializeObject(ListaDados);
                    envio.EnviaPost(enviojson, 0, "SendDadosPDVOffCaixa");
                }
                #endregion
                
                #region Caixaonline && Pedidosonline
                request = HttpWebRequest.CreateHttp(url + "/api_galletec.php?metodo=GetDadosPDVOffCaixa&api_key=" + chave + "&id_loja=" + loja);
                request.Method = "GET";
                request.UserAgent = "RequisicaoWebDemo";

                resposta = request.GetResponse();

                streamDados = resposta.GetResponseStream();
                leitor = new System.IO.StreamReader(streamDados, Encoding.UTF8);
                varResposta = leitor.ReadToEnd();

                streamDados.Close();
                resposta.Close();

                var DadosCaixaJson = Newtonsoft.Json.JsonConvert.DeserializeObject<Sincronismo>(varResposta.ToString());

                if (DadosCaixaJson != null)
                {
                    // Marks as synchronized the registers whose IDs the server reports, joined
                    // with commas as for the orders.
                    ServiceSincronizacao.ConfirmaSincronismoCaixas(String.Join(",", DadosCaixaJson.Caixas.Select(x => x.IDCaixa)));
                }
                #endregion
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
    }
}
