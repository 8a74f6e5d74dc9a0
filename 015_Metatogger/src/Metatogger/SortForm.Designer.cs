namespace MetatOGGer
{
    partial class SortForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SortForm));
            this.btnOK = new System.Windows.Forms.Button();
            this.dgvSort = new System.Windows.Forms.DataGridView();
            this.colSort = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colCombo = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.colOrder = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.btnAddLevel = new System.Windows.Forms.Button();
            this.btnRemoveLevel = new System.Windows.Forms.Button();
            this.btnUp = new System.Windows.Forms.Button();
            this.btnDown = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.dgvSort)).BeginInit();
            this.SuspendLayout();
            // 
            // btnOK
            // 
            resources.ApplyResources(this.btnOK, "btnOK");
            this.btnOK.Name = "btnOK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // dgvSort
            // 
            this.dgvSort.AllowDrop = true;
            this.dgvSort.AllowUserToAddRows = false;
            this.dgvSort.AllowUserToDeleteRows = false;
            this.dgvSort.AllowUserToResizeRows = false;
            resources.ApplyResources(this.dgvSort, "dgvSort");
            this.dgvSort.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dgvSort.BackgroundColor = System.Drawing.SystemColors.Window;
            this.dgvSort.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.dgvSort.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colSort,
            this.colCombo,
            this.colOrder});
            this.dgvSort.Name = "dgvSort";
            this.dgvSort.RowHeadersVisible = false;
            this.dgvSort.MouseDown += new System.Windows.Forms.MouseEventHandler(this.dgvSort_MouseDown);
            this.dgvSort.DragOver += new System.Windows.Forms.DragEventHandler(this.dgvSort_DragOver);
            this.dgvSort.MouseMove += new System.Windows.Forms.MouseEventHandler(this.dgvSort_MouseMove);
            this.dgvSort.EditingControlShowing += new System.Windows.Forms.DataGridViewEditingControlShowingEventHandler(this.dgvSort_EditingControlShowing);
            this.dgvSort.DragDrop += new System.Windows.Forms.DragEventHandler(this.dgvSort_DragDrop);
            // 
            // colSort
            // 
            this.colSort.FillWeight = 20F;
            resources.ApplyResources(this.colSort, "colSort");
            this.colSort.Name = "colSort";
            this.colSort.ReadOnly = true;
            this.colSort.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.colSort.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // colCombo
            // 
            this.colCombo.FillWeight = 142.3858F;
            resources.ApplyResources(this.colCombo, "colCombo");
            this.colCombo.Name = "colCombo";
            // 
            // colOrder
            // 
            this.colOrder.FillWeight = 142.3858F;
            resources.ApplyResources(this.colOrder, "colOrder");
            this.colOrder.Name = "colOrder";
            // 
            // btnAddLevel
            // 
            this.btnAddLevel.Image = global::MetatOGGer.Properties.Resources.AddTableHS;
            resources.ApplyResources(this.btnAddLevel, "btnAddLevel");
            this.btnAddLevel.Name = "btnAddLevel";
            this.btnAddLevel.UseVisualStyleBackColor = true;
            this.btnAddLevel.Click += new System.EventHandler(this.btnAddLevel_Click);
            // 
            // btnRemoveLevel
            // 
            this.btnRemoveLevel.Image = global::MetatOGGer.Properties.Resources.DeleteHS;
            resources.ApplyResources(this.btnRemoveLevel, "btnRemoveLevel");
            this.btnRemoveLevel.Name = "btnRemoveLevel";
            this.btnRemoveLevel.UseVisualStyleBackColor = true;
            this.btnRemoveLevel.Click += new System.EventHandler(this.btnRemoveLevel_Click);
            // 
            // btnUp
            // 
            resources.ApplyResources(this.btnUp, "btnUp");
            this.btnUp.Image = global::MetatOGGer.Properties.Resources.GoToUpHS;
            this.btnUp.Name = "btnUp";
            this.btnUp.UseVisualStyleBackColor = true;
            this.btnUp.Click += new System.EventHandler(this.btnUp_Click);
            // 
            // btnDown
            // 
            resources.ApplyResources(this.btnDown, "btnDown");
            this.btnDown.Image = global::MetatOGGer.Properties.Resources.GoToDownHS;
            this.btnDown.Name = "btnDown";
            this.btnDown.UseVisualStyleBackColor = true;
            this.btnDown.Click += new System.EventHandler(this.btnDown_Click);
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // SortForm
            // 
            this.AcceptButton = this.btnOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnDown);
            this.Controls.Add(this.btnUp);
            this.Controls.Add(this.btnRemoveLevel);
            this.Controls.Add(this.btnAddLevel);
            this.Controls.Add(this.dgvSort);
            this.Controls.Add(this.btnOK);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SortForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            ((System.ComponentModel.ISupportInitialize)(this.dgvSort)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.DataGridView dgvSort;
        private System.Windows.Forms.Button btnAddLevel;
        private System.Windows.Forms.Button btnRemoveLevel;
        private System.Windows.Forms.Button btnUp;
        private System.Windows.Forms.Button btnDown;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.DataGridViewTextBoxColumn colSort;
        private System.Windows.Forms.DataGridViewComboBoxColumn colCombo;
        private System.Windows.Forms.DataGridViewComboBoxColumn colOrder;
    }
}
