/*
 * Shows a fixed login dialog that can be left only by a valid login or by ending the process. The
 * load button appears only while the local user table is empty. It fetches one JSON document from
 * the back office, copies the store name, theme and store type into the first Ajustes row, and
 * stores menus, products and users through SincronizacaoService. A successful login fills
 * Program.UsuarioLogado, sets the OK result and closes the dialog.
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
using Newtonsoft.Json;
using QUARANIA.DAO;
using QUARANIA.DAO.Model;
using QUARANIA.Service;
using IxdeMex.Models;

namespace IxdeMex
{
    /// <summary>
    /// Login of the point of sale. A right login and password set Program.UsuarioLogado; "Sair"
    /// ends the program. On a database with no users yet, "Carregar dados"
    /// brings users, menus and products from the back office, as Ajustes does later.
    /// </summary>
    public class PDVAlimentacao : Form
    {
        private readonly TextBox TxLogin = new TextBox();
        private readonly TextBox TxSenha = new TextBox();
        private readonly Button BtnEntrar = new Button();
        private readonly Button BtnCarregar = new Button();
        private readonly Label LblMensagem = new Label();
        /// <summary>
        /// Set just before Close on a good login, so PDVAlimentacao_FormClosing lets that close
        /// through.
        /// </summary>
        private bool Logado;

        public PDVAlimentacao()
        {
            Text = "IxdeMex - Login";
            ClientSize = new Size(320, 195);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;

            Controls.Add(new Label { Text = "Usuario", Location = new Point(20, 20), AutoSize = true });
            TxLogin.Name = "TxLogin";
            TxLogin.SetBounds(100, 17, 190, 20);
            Controls.Add(TxLogin);
            Controls.Add(new Label { Text = "Senha", Location = new Point(20, 52), AutoSize = true });
            TxSenha.Name = "TxSenha";
            TxSenha.UseSystemPasswordChar = true;
            TxSenha.SetBounds(100, 49, 190, 20);
            Controls.Add(TxSenha);

            BtnEntrar.Name = "BtnEntrar";
            BtnEntrar.Text = "Entrar";
            BtnEntrar.SetBounds(100, 82, 90, 30);
            BtnEntrar.Click += BtnEntrar_Click;
            Controls.Add(BtnEntrar);
            // Enter in either box presses Entrar.
            AcceptButton = BtnEntrar;

            BtnCarregar.Name = "BtnCarregar";
            BtnCarregar.Text = "Carregar dados";
            BtnCarregar.SetBounds(100, 150, 190, 30);
            BtnCarregar.Click += BtnCarregar_Click;
            Controls.Add(BtnCarregar);

            var BtnSair = new Button { Name = "BtnSair", Text = "Sair" };
            BtnSair.SetBounds(200, 82, 90, 30);
            // Ends the process at once instead of closing the form, which the FormClosing guard
            // would cancel.
            BtnSair.Click += (s, e) => Environment.Exit(0);
            Controls.Add(BtnSair);

            LblMensagem.Name = "LblMensagem";
            LblMensagem.SetBounds(20, 118, 280, 30);
            LblMensagem.ForeColor = Color.DarkRed;
            Controls.Add(LblMensagem);

            // Checked on each load: the button shows only when the Usuarios table has no rows.
            Load += (s, e) => BtnCarregar.Visible = !new Repositorio<QUARANIA.DAO.Model.Tabelas.Usuarios>().GetAll().Any();
            FormClosing += PDVAlimentacao_FormClosing;
        }

        private void BtnEntrar_Click(object sender, EventArgs e)
        {
            var usuario = new UsuarioDAO().Login(new UsuariosSQL { login = TxLogin.Text, senha = TxSenha.Text });
            // A null answer means no user matched; the password box is cleared and the dialog
            // stays open.
            if (usuario == null)
            {
                LblMensagem.Text = "Usuario ou senha invalidos";
                TxSenha.Clear();
                return;
            }
            Program.UsuarioLogado = new ModelUsuarioLogado { nome = usuario.Nome, IdRemoto = usuario.IdRemoto };
            Logado = true;
            // The OK result lets a caller of ShowDialog tell a login from any other end.
            DialogResult = DialogResult.OK;
            Close();
        }

        private void BtnCarregar_Click(object sender, EventArgs e)
        {
            try
            {
                var Url = ConfigurationManager.AppSettings["Url"];
                // The method, API key and store id go in the query string; the settings come from
                // the application configuration.
                var request = (HttpWebRequest)WebRequest.Create(Url + "/api_exemplo.php?metodo=GetDadosPDVOff&api_key=" + ConfigurationManager.AppSettings["ChaveUrl"] + "&id_loja=" + ConfigurationManager.AppSettings["IdLoja"]);
                request.UserAgent = "RequisicaoWebDemo";
                string rawmessage;
                using (var response = request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                    rawmessage = reader.ReadToEnd();
                var Recebimento = JsonConvert.DeserializeObject<ModelRecebimento>(rawmessage);

                var ajustes = new AjustesService();
                // The first Ajustes row is updated in place; with no row, the access below throws
                // and the catch shows the error.
                var Vonfig = ajustes.GetAll().FirstOrDefault();
                Vonfig.nome_loja = Recebimento.nome_loja;
                Vonfig.TemaBase64 = Recebimento.thema_b64;
                Vonfig.TipoLoja = Recebimento.tipo_loja;
                ajustes.Update(Vonfig);
                var Service = new SincronizacaoService();
                Service.InsereMenus(Recebimento.Categoria.Select(x => x.ToDomain()).ToList());
                Service.InsereProdutos(Recebimento.Produto.Select(x => x.ToDomain()).ToList());
                // Relations are fixed after both menus and products are stored, and users are
                // inserted last.
                Service.AjustaRelacionamentos();
                Service.InsereUsuarios(Recebimento.Usuario.Select(x => x.ToDomain()).ToList());
                LblMensagem.Text = Recebimento.Usuario.Count + " usuarios e " + Recebimento.Produto.Count + " produtos carregados";
                // The button stays only when the back office sent no users, so a load can be
                // repeated until some arrive.
                BtnCarregar.Visible = !Recebimento.Usuario.Any();
            }
            catch (Exception es)
            {
                // Any failure from the request to the inserts ends here, and only its message is
                // shown in the label.
                LblMensagem.Text = "Erro ao carregar: " + es.Message;
            }
        }

        /// <summary>The dialog closes only by a login; "Sair" ends the program.</summary>
        private void PDVAlimentacao_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only a user close is cancelled before login; closes for other reasons, such as
            // Windows shutting down, go through.
            if (!Logado && e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
            }
        }
    }
}
