/*
 * Lists every product in a grid and applies each typed quantity straight to stored stock. Load
 * binds the grid and sets up columns by position; the change handler then reads those same
 * positions, updates the product through the service and refreshes the shown stock. A per-product
 * record of amounts already applied lets a re-edited quantity replace the earlier one instead of
 * adding to it. Positive amounts, and negative amounts with a justification, are also packed into
 * a movement payload and serialized to JSON.
 */
using QUARANIA.Service;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using IxdeMex.Models;
using IxdeMex.Models.EnviosSmart;
using QUARANIA.DAO.Model.Tabelas;

namespace IxdeMex
{
    public partial class EntradaEstoque : Form
    {
        private ProdutosService produtosService = new ProdutosService();
        /// <summary>
        /// Maps the local product id to the amount last applied from its quantity cell. Entering 5
        /// and then changing it to 8 applies +5 and then +3, so the stock moves by 8 in total.
        /// </summary>
        private Dictionary<int, int> quantidadesAplicadas = new Dictionary<int, int>();

        /// <summary>
        /// Its IdRemoto becomes idUsuario in the payloads; the parameterless constructor keeps this
        /// default instance.
        /// </summary>
        private ModelUsuarioLogado modelUsuario = new ModelUsuarioLogado();
        public EntradaEstoque(ModelUsuarioLogado Itens)
        {
            modelUsuario = Itens;
            InitializeComponent();
        }
        public EntradaEstoque()
        {
            InitializeComponent();
        }

        private void EntradaEstoque_Load(object sender, EventArgs e)
        {
            // The filter is always true, so every product is loaded, ordered by name.
            var produtos = this.produtosService.Find(" 1 = 1 order by Nome ");

            var exitprodutos = produtos.ConvertAll(x => new ModelProdutosEstoque(x));

            DgProdutos.DataSource = exitprodutos;

            // Columns are generated from ModelProdutosEstoque's properties and used by position
            // here and in the change handler: 0 local id, 3 id sent in payloads, 5 current stock,
            // 6 entered quantity, 7 justification. Reordering those properties breaks both
            // methods.
            DgProdutos.Columns[0].Visible = false;
            DgProdutos.Columns[1].ReadOnly = true;
            DgProdutos.Columns[2].Visible = false;
            DgProdutos.Columns[3].Visible = false;
            DgProdutos.Columns[4].Visible = false;
            DgProdutos.Columns[5].ReadOnly = true;

            DgProdutos.EditMode = DataGridViewEditMode.EditOnEnter;

            DgProdutos.Columns[1].HeaderText = "Nome do Produto";
            DgProdutos.Columns[5].HeaderText = "Quantidade Atual";
            DgProdutos.Columns[6].HeaderText = "Quantidade Inserida";
            DgProdutos.Columns[7].HeaderText = "Justificativa";

            DgProdutos.Columns[1].Width = 200;
            DgProdutos.Columns[5].Width = 200;
            DgProdutos.Columns[6].Width = 200;
            DgProdutos.Columns[7].Width = 200;
        }

        private void DgProdutos_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // Header cells report a row index of -1. Only the entered quantity (column 6) moves
            // the stock; typing the justification must not apply it again.
            if (e.RowIndex > -1 && e.ColumnIndex == 6)
            {
                // Column 0 is both the lookup key for the product and the key in
                // quantidadesAplicadas.
                int idProdutoLinha = Convert.ToInt32(DgProdutos.Rows[e.RowIndex].Cells[0].Value);
                var produto = this.produtosService.GetById(idProdutoLinha);

                // Cell 6 holds a signed amount; the part not yet applied is added to the stored stock. With 10 in
                // stock, entering 3 gives 13 and entering -3 gives 7. Convert.ToInt32 turns a null
                // cell into 0, and non-numeric text throws.
                int qtdInformada = Convert.ToInt32(DgProdutos.Rows[e.RowIndex].Cells[6].Value);
                int qtdAplicada;
                // With no earlier entry, qtdAplicada stays 0 and the whole entered amount is
                // applied.
                quantidadesAplicadas.TryGetValue(idProdutoLinha, out qtdAplicada);
                produto.QtdEstoque = produto.QtdEstoque + (qtdInformada - qtdAplicada);
                quantidadesAplicadas[idProdutoLinha] = qtdInformada;

                produtosService.Update(produto);
                // Writing column 5 raises this event again, but the column check ignores it.
                DgProdutos.Rows[e.RowIndex].Cells[5].Value = produto.QtdEstoque;

                // A negative amount is packed only when a justification is present. Zero matches
                // neither branch.
                if (Convert.ToInt32(DgProdutos.Rows[e.RowIndex].Cells[6].Value) < 0 && !string.IsNullOrEmpty(DgProdutos.Rows[e.RowIndex].Cells[7].Value.ToString()))
                {
                    ModelEnvioEstoqueSmart modelacc = new ModelEnvioEstoqueSmart();
                    IxdeMex.Models.EnviosSmart.Produtos produto1 = new IxdeMex.Models.EnviosSmart.Produtos();

                    // The payload takes its id from column 3, not from the local id in column 0.
                    produto1.idProduto = Convert.ToInt32(DgProdutos.Rows[e.RowIndex].Cells[3].Value);
                    produto1.qtdMovimentada = Convert.ToInt32(DgProdutos.Rows[e.RowIndex].Cells[6].Value);
                    produto1.idUsuario = modelUsuario.IdRemoto;
                    produto1.justificativa = DgProdutos.Rows[e.RowIndex].Cells[7].Value.ToString();

                    modelacc.Produtos = produto1;

                    var prod = Newtonsoft.Json.JsonConvert.SerializeObject(modelacc);
                }

                if (Convert.ToInt32(DgProdutos.Rows[e.RowIndex].Cells[6].Value) > 0)
                {
                    ModelEnvioEstoqueSmart modelacc = new ModelEnvioEstoqueSmart();
                    IxdeMex.Models.EnviosSmart.Produtos produto1 = new IxdeMex.Models.EnviosSmart.Produtos();

                    produto1.idProduto = Convert.ToInt32(DgProdutos.Rows[e.RowIndex].Cells[3].Value);
                    produto1.qtdMovimentada = Convert.ToInt32(DgProdutos.Rows[e.RowIndex].Cells[6].Value);
                    produto1.idUsuario = modelUsuario.IdRemoto;
                    produto1.justificativa = DgProdutos.Rows[e.RowIndex].Cells[7].Value.ToString();

                    modelacc.Produtos = produto1;

                    var prod = Newtonsoft.Json.JsonConvert.SerializeObject(modelacc);
                }
            }

        }
    }
}
