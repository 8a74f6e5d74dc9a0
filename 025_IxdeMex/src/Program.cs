using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using IxdeMex.Models;
using QUARANIA.DAO;
using QUARANIA.DAO.Model;
using Tabelas = QUARANIA.DAO.Model.Tabelas;
using QUARANIA.Service;

namespace IxdeMex
{
    static class Program
    {
        /// <summary>The operator logged in; nome stays null until the login.</summary>
        public static ModelUsuarioLogado UsuarioLogado = new ModelUsuarioLogado();

        /// <summary>The order being built on the sales screen.</summary>
        public static List<ProdutosTela> ModelTela = new List<ProdutosTela>();

        /// <summary>The sales screen, shown again when the other screens close.</summary>
        public static Form Sistema;

        /// <summary>The last fiscal coupon issued, for "Cancelar Ultima Nota".</summary>
        public static OpenAC.Net.Sat.CFe UltimoXml;

        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            CriaBanco();
            Application.Run(Sistema = new Alimentacao());
        }

        /// <summary>
        /// Creates or completes the schema, and on a new database the settings row and the payment
        /// methods, which no screen creates. Users, menus and products come from the back office.
        /// </summary>
        public static void CriaBanco()
        {
            new AtualizacoesBDDAO<Tabelas.Ajustes>().Checagem(new Tabelas.Ajustes());
            new AtualizacoesBDDAO<Tabelas.Caixa>().Checagem(new Tabelas.Caixa());
            new AtualizacoesBDDAO<Tabelas.Categorias>().Checagem(new Tabelas.Categorias());
            new AtualizacoesBDDAO<Tabelas.Fechamento>().Checagem(new Tabelas.Fechamento());
            new AtualizacoesBDDAO<Tabelas.Pagamentos>().Checagem(new Tabelas.Pagamentos());
            new AtualizacoesBDDAO<Tabelas.Pedido>().Checagem(new Tabelas.Pedido());
            new AtualizacoesBDDAO<Tabelas.Pedido_item>().Checagem(new Tabelas.Pedido_item());
            new AtualizacoesBDDAO<Tabelas.Pedido_Pagamento>().Checagem(new Tabelas.Pedido_Pagamento());
            new AtualizacoesBDDAO<Tabelas.Produtos>().Checagem(new Tabelas.Produtos());
            new AtualizacoesBDDAO<Tabelas.ProdutosCategorias>().Checagem(new Tabelas.ProdutosCategorias());
            new AtualizacoesBDDAO<Tabelas.Usuarios>().Checagem(new Tabelas.Usuarios());

            var ajustes = new AjustesService();
            if (!ajustes.GetAll().Any())
            {
                new SincronizacaoDAO().InsereAjustesIniciais(new AjustesIniciaisSQL { FontProdutos = 12, FontPagamento = 12, TipoLoja = "Alimentacao" });
                var aj = ajustes.GetAll().First();
                aj.ColunasImpressora = 48;
                aj.Impressora = "Daruma DR800";
                aj.MarcaImpressora = "Daruma";
                aj.Imprimir = "Sempre Imprimir Fiscal";
                aj.MsgSat = "";
                ajustes.Update(aj);
            }

            var pagamentos = new Repositorio<Tabelas.Pagamentos>();
            if (!pagamentos.GetAll().Any())
            {
                var formas = new[] { "Dinheiro", "Cartao de Credito", "Cartao de Debito" };
                for (int i = 0; i < formas.Length; i++)
                {
                    pagamentos.Insert(new Tabelas.Pagamentos { Nome = formas[i], Id_Externo = i + 1, GeraTroco = i == 0 ? 1 : 0, TipoPagamento = i + 1, Imagem = Icone(formas[i]) });
                }
            }
        }

        /// <summary>A plain PNG with the initials of a payment method, as base64.</summary>
        private static string Icone(string nome)
        {
            using (var bmp = new Bitmap(48, 48))
            using (var g = Graphics.FromImage(bmp))
            using (var fonte = new Font(FontFamily.GenericSansSerif, 14, FontStyle.Bold))
            using (var ms = new MemoryStream())
            {
                g.Clear(Color.SteelBlue);
                var iniciais = string.Concat(nome.Split(' ').Where(p => p.Length > 0).Select(p => p[0])).ToUpper();
                g.DrawString(iniciais, fonte, Brushes.White, 4, 12);
                bmp.Save(ms, ImageFormat.Png);
                return Convert.ToBase64String(ms.ToArray());
            }
        }
    }
}
