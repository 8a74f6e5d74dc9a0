/*
 * Base class for the point-of-sale UI tests. Its constructor deletes the test database and printer
 * folder, has the program create a fresh database, resets the program's static state and starts a
 * 40 ms timer. On each tick the timer answers message boxes and fills in and submits the login
 * dialog. Helpers find controls recursively, raise Click through reflection, pump messages while
 * waiting and query the SQLite file with Dapper. IniciaBackOffice writes a shop JSON file and
 * starts a local stub server on port 5097. CarregaLoja and TelaDeVendas build the loaded shop and
 * the sales screen on top of it, and Dispose stops the timer, disposes open forms and kills the
 * server.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using IxdeMex.Models;
using QUARANIA.DAO;
using QUARANIA.DAO.Model;
using QUARANIA.Service;

namespace IxdeMex.Tests
{
    /// <summary>
    /// A fresh database (App.config: ixdemex-tests.db) made by the program's own start, the
    /// program's static state reset, and a watcher that answers the message boxes and the login
    /// dialog the screens open, as a user would.
    /// </summary>
    public abstract class Ambiente : IDisposable
    {
        /// <summary>
        /// API key written into the back-office file unless a test passes another.
        /// </summary>
        public const string Chave = "chave-teste";
        /// <summary>
        /// Strings from each message box the watcher handled, in the order seen.
        /// </summary>
        protected readonly List<string> Mensagens = new List<string>();
        /// <summary>
        /// Button text the watcher presses in a message box; a box without such a button is closed
        /// instead.
        /// </summary>
        protected string RespostaSimNao = "Yes";
        /// <summary>
        /// Login and password the watcher types into the login dialog; tests can change them.
        /// </summary>
        protected string LoginDoDialogo = "caixa", SenhaDoDialogo = "1234";
        /// <summary>
        /// A Forms timer ticks on the UI thread, so the watcher runs only while messages are
        /// pumped, as in Espera or a modal loop.
        /// </summary>
        private readonly System.Windows.Forms.Timer Vigia = new System.Windows.Forms.Timer { Interval = 40 };
        private Process BackOffice;
        protected string ArquivoBackOffice;

        protected Ambiente()
        {
            // Makes the relative database name resolve in the output folder, the same file that
            // Valor opens.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            File.Delete("ixdemex-tests.db");
            var impressora = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "impressora");
            if (Directory.Exists(impressora)) Directory.Delete(impressora, true);
            // Recreates the database, then resets the program's statics so no test sees another's
            // user, products or last XML.
            Program.CriaBanco();
            Program.UsuarioLogado = new ModelUsuarioLogado();
            Program.ModelTela = new List<ProdutosTela>();
            Program.UltimoXml = null;
            Program.Sistema = new Form();
            Vigia.Tick += Vigia_Tick;
            Vigia.Start();
        }

        private void Vigia_Tick(object sender, EventArgs e)
        {
            foreach (var f in Application.OpenForms.Cast<Form>().ToList())
            {
                if (f.GetType().Name.Contains("MessageBox"))
                {
                    // Reflection gathers the box's private string fields, joined with spaces, as
                    // the recorded message.
                    Mensagens.Add(string.Join(" ", f.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance)
                        .Where(c => c.FieldType == typeof(string)).Select(c => c.GetValue(f))));
                    // Ignores '&' mnemonics when matching the button text.
                    var botao = Todos(f).OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", "") == RespostaSimNao);
                    if (botao != null) Clica(botao); else f.Close();
                }
                else if (f is PDVAlimentacao && f.Visible)
                {
                    Acha(f, "TxLogin").Text = LoginDoDialogo;
                    Acha(f, "TxSenha").Text = SenhaDoDialogo;
                    // Submits the login dialog as a user would, with the configured credentials.
                    Clica(Acha(f, "BtnEntrar"));
                }
            }
        }

        /// <summary>
        /// Walks every descendant depth-first, each parent before its children.
        /// </summary>
        protected static IEnumerable<Control> Todos(Control raiz)
        {
            foreach (Control c in raiz.Controls)
            {
                yield return c;
                foreach (var d in Todos(c)) yield return d;
            }
        }

        /// <summary>
        /// Searches all descendants; First throws if no control has that name.
        /// </summary>
        protected static Control Acha(Control raiz, string nome) => raiz.Controls.Find(nome, true).First();

        protected static void Clica(Control botao) =>
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(botao, new object[] { EventArgs.Empty });

        protected static void Invoca(object tela, string metodo) =>
            tela.GetType().GetMethod(metodo, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).Invoke(tela, new object[] { null, EventArgs.Empty });

        /// <summary>
        /// Pumps messages in 20 ms steps; on timeout it returns silently, and the caller's asserts
        /// decide the result.
        /// </summary>
        protected static void Espera(Func<bool> condicao, int ms = 10000)
        {
            var fim = DateTime.Now.AddMilliseconds(ms);
            while (!condicao() && DateTime.Now < fim)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        protected static T Valor<T>(string sql)
        {
            // Pooling=False closes the file when the connection is disposed, so the next
            // constructor can delete it; no rows give default(T).
            using (var c = new Microsoft.Data.Sqlite.SqliteConnection("Data Source=ixdemex-tests.db;Pooling=False"))
                return Dapper.SqlMapper.Query<T>(c, sql).FirstOrDefault();
        }

        /// <summary>The shop as the back office holds it: one user, two menus, three products.</summary>
        protected void IniciaBackOffice(string chave = Chave)
        {
            // A new file name per call, so runs never share back-office data.
            ArquivoBackOffice = Path.Combine(Path.GetTempPath(), "backoffice-" + Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(ArquivoBackOffice, "{\"api_key\":\"" + chave + "\",\"nome_loja\":\"Lanchonete Teste\",\"thema_b64\":\"\",\"tipo_loja\":\"Alimentacao\"," +
                "\"Usuario\":[{\"id\":7,\"nome\":\"Caixa 1\",\"login\":\"caixa\",\"senha\":\"1234\"}]," +
                "\"Categoria\":[{\"id\":10,\"nome\":\"Bebidas\",\"imagem\":\"\"},{\"id\":20,\"nome\":\"Lanches\",\"imagem\":\"\"}]," +
                "\"Produto\":[{\"id\":101,\"nome\":\"Suco\",\"preco\":6.5,\"id_categoria\":10,\"ncm\":\"20098990\",\"estoque\":20},{\"id\":102,\"nome\":\"Agua\",\"preco\":3.0,\"id_categoria\":10,\"estoque\":30}," +
                "{\"id\":201,\"nome\":\"X-Burguer\",\"preco\":18.0,\"id_categoria\":20,\"estoque\":10}],\"Pedidos\":[],\"Caixas\":[]}");
            var raiz = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.."));
            // Debug is tried before Release; First throws if neither build exists.
            var dll = new[] { "Debug", "Release" }.Select(c => Path.Combine(raiz, "stubs/BackOffice/bin", c, "net10.0/BackOffice.dll")).First(File.Exists);
            BackOffice = Process.Start(new ProcessStartInfo("dotnet", "\"" + dll + "\" 5097 \"" + ArquivoBackOffice + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
            // Blocks until the server prints its first line, then checks that the port accepts a
            // connection.
            BackOffice.StandardOutput.ReadLine();
            using (var c = new TcpClient()) c.Connect("127.0.0.1", 5097);
        }

        /// <summary>
        /// Parses the back-office file as it stands now.
        /// </summary>
        protected Newtonsoft.Json.Linq.JObject DadosBackOffice() => Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(ArquivoBackOffice));

        /// <summary>The first data of a fresh install, as the login's "Carregar dados" brings it.</summary>
        protected void CarregaLoja()
        {
            IniciaBackOffice();
            // Pressing the login screen's load button brings the shop's data into the fresh
            // database.
            using (var login = new PDVAlimentacao()) Clica(Acha(login, "BtnCarregar"));
        }

        protected static void AbreCaixa() =>
            new CaixaService().InsereAberturaCaixa(new CaixaSQL { VlCaixaAbertura = "100", IdUsuarioAbertura = 7 });

        /// <summary>The sales screen as the program starts it, with the till open and a user logged in.</summary>
        protected static Alimentacao TelaDeVendas()
        {
            AbreCaixa();
            Loga();
            var tela = new Alimentacao();
            Program.Sistema = tela;
            tela.Show();
            // Waits until product buttons, tagged "Produto_", have been added.
            Espera(() => Todos(tela).Any(c => (c.Tag ?? "").ToString().StartsWith("Produto_")));
            return tela;
        }

        protected static Dictionary<string, Button> BotoesDeProduto(Form tela) =>
            Todos(tela).OfType<Button>().Where(b => (b.Tag ?? "").ToString().StartsWith("Produto_")).ToDictionary(b => b.Text);

        /// <summary>
        /// The same name and remote id as the back-office user.
        /// </summary>
        protected static void Loga() => Program.UsuarioLogado = new ModelUsuarioLogado { nome = "Caixa 1", IdRemoto = 7 };

        protected static string Impresso(string impressora = "Daruma DR800")
        {
            var arquivo = Vip.Printer.Printer.Arquivo(impressora);
            // An empty string when nothing was printed to that printer.
            return File.Exists(arquivo) ? File.ReadAllText(arquivo) : "";
        }

        public virtual void Dispose()
        {
            Vigia.Stop();
            // Copied to a list first, because disposing forms changes OpenForms.
            foreach (var f in Application.OpenForms.Cast<Form>().ToList()) f.Dispose();
            // Kills the server only if it is still running, and waits so the process is gone
            // before the next test.
            if (BackOffice != null && !BackOffice.HasExited) { BackOffice.Kill(); BackOffice.WaitForExit(); }
        }
    }
}
