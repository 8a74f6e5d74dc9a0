namespace IxdeMex
{
    partial class EntradaEstoque
    {
        /// <summary>
        /// Variável de designer necessária.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Limpar os recursos que estão sendo usados.
        /// </summary>
        /// <param name="disposing">true se for necessário descartar os recursos gerenciados; caso contrário, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Código gerado pelo Windows Form Designer

        /// <summary>
        /// Método necessário para suporte ao Designer - não modifique 
        /// o conteúdo deste método com o editor de código.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EntradaEstoque));
            this.DgProdutos = new System.Windows.Forms.DataGridView();
            ((System.ComponentModel.ISupportInitialize)(this.DgProdutos)).BeginInit();
            this.SuspendLayout();
            // 
            // DgProdutos
            // 
            this.DgProdutos.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.DgProdutos.Location = new System.Drawing.Point(12, 12);
            this.DgProdutos.Name = "DgProdutos";
            this.DgProdutos.Size = new System.Drawing.Size(844, 426);
            this.DgProdutos.TabIndex = 0;
            this.DgProdutos.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.DgProdutos_CellValueChanged);
            // 
            // EntradaEstoque
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(868, 450);
            this.Controls.Add(this.DgProdutos);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EntradaEstoque";
            this.Text = "Entrada de Estoque";
            this.Load += new System.EventHandler(this.EntradaEstoque_Load);
            ((System.ComponentModel.ISupportInitialize)(this.DgProdutos)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.DataGridView DgProdutos;
    }
}
