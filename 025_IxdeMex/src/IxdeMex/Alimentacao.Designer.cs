namespace IxdeMex
{
    partial class Alimentacao
    {
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Panel Painel1;
        private System.Windows.Forms.Panel Painel3;
        private System.Windows.Forms.Panel Painel4;
        private System.Windows.Forms.Panel Painel5;
        private System.Windows.Forms.Label LblPreco;
        private System.Windows.Forms.Button BtnFinalizar;
        private System.Windows.Forms.Button BtnOutros;
        private System.Windows.Forms.Timer TimerEnvioDados;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Alimentacao));
            this.Painel1 = new System.Windows.Forms.Panel();
            this.BtnOutros = new System.Windows.Forms.Button();
            this.BtnFinalizar = new System.Windows.Forms.Button();
            this.Painel4 = new System.Windows.Forms.Panel();
            this.Painel3 = new System.Windows.Forms.Panel();
            this.LblPreco = new System.Windows.Forms.Label();
            this.Painel5 = new System.Windows.Forms.Panel();
            this.TimerEnvioDados = new System.Windows.Forms.Timer(this.components);
            this.Painel1.SuspendLayout();
            this.Painel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // Painel1
            // 
            this.Painel1.BackColor = System.Drawing.Color.Transparent;
            this.Painel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Painel1.Controls.Add(this.BtnOutros);
            this.Painel1.Controls.Add(this.BtnFinalizar);
            this.Painel1.Location = new System.Drawing.Point(3, 4);
            this.Painel1.Name = "Painel1";
            this.Painel1.Size = new System.Drawing.Size(480, 100);
            this.Painel1.TabIndex = 0;
            // 
            // BtnOutros
            // 
            this.BtnOutros.BackColor = System.Drawing.Color.Transparent;
            this.BtnOutros.FlatAppearance.BorderSize = 0;
            this.BtnOutros.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.BtnOutros.Font = new System.Drawing.Font("Microsoft Sans Serif", 27F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.BtnOutros.Location = new System.Drawing.Point(341, 7);
            this.BtnOutros.Name = "BtnOutros";
            this.BtnOutros.Size = new System.Drawing.Size(124, 77);
            this.BtnOutros.TabIndex = 1;
            this.BtnOutros.Text = "Outros";
            this.BtnOutros.UseVisualStyleBackColor = false;
            this.BtnOutros.Click += new System.EventHandler(this.BtnOutros_Click);
            // 
            // BtnFinalizar
            // 
            this.BtnFinalizar.Enabled = false;
            this.BtnFinalizar.FlatAppearance.BorderSize = 0;
            this.BtnFinalizar.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.BtnFinalizar.Font = new System.Drawing.Font("Microsoft Sans Serif", 27.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.BtnFinalizar.Location = new System.Drawing.Point(12, 7);
            this.BtnFinalizar.Name = "BtnFinalizar";
            this.BtnFinalizar.Size = new System.Drawing.Size(319, 78);
            this.BtnFinalizar.TabIndex = 0;
            this.BtnFinalizar.Text = "Finalizar Pedido";
            this.BtnFinalizar.UseVisualStyleBackColor = false;
            this.BtnFinalizar.Click += new System.EventHandler(this.BtnFinalizar_Click);
            // 
            // Painel4
            // 
            this.Painel4.AutoScroll = true;
            this.Painel4.BackColor = System.Drawing.Color.Transparent;
            this.Painel4.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Painel4.Location = new System.Drawing.Point(483, 104);
            this.Painel4.Name = "Painel4";
            this.Painel4.Size = new System.Drawing.Size(316, 347);
            this.Painel4.TabIndex = 2;
            this.Painel4.Paint += new System.Windows.Forms.PaintEventHandler(this.Painel4_Paint);
            // 
            // Painel3
            // 
            this.Painel3.BackColor = System.Drawing.Color.Transparent;
            this.Painel3.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Painel3.Controls.Add(this.LblPreco);
            this.Painel3.Location = new System.Drawing.Point(483, 4);
            this.Painel3.Name = "Painel3";
            this.Painel3.Size = new System.Drawing.Size(316, 100);
            this.Painel3.TabIndex = 1;
            // 
            // LblPreco
            // 
            this.LblPreco.AutoSize = true;
            this.LblPreco.BackColor = System.Drawing.Color.Transparent;
            this.LblPreco.Font = new System.Drawing.Font("Microsoft Sans Serif", 48F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.LblPreco.Location = new System.Drawing.Point(121, 13);
            this.LblPreco.Name = "LblPreco";
            this.LblPreco.Size = new System.Drawing.Size(162, 73);
            this.LblPreco.TabIndex = 0;
            this.LblPreco.Text = "0,00";
            // 
            // Painel5
            // 
            this.Painel5.BackColor = System.Drawing.Color.Transparent;
            this.Painel5.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Painel5.Location = new System.Drawing.Point(3, 104);
            this.Painel5.Name = "Painel5";
            this.Painel5.Size = new System.Drawing.Size(480, 100);
            this.Painel5.TabIndex = 3;
            this.Painel5.Paint += new System.Windows.Forms.PaintEventHandler(this.Painel5_Paint);
            // 
            // TimerEnvioDados
            // 
            this.TimerEnvioDados.Interval = 10000;
            this.TimerEnvioDados.Tick += new System.EventHandler(this.TimerEnvioDados_Tick);
            // 
            // Alimentacao
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Controls.Add(this.Painel5);
            this.Controls.Add(this.Painel4);
            this.Controls.Add(this.Painel3);
            this.Controls.Add(this.Painel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Alimentacao";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += new System.EventHandler(this.Form1_Load);
            this.SizeChanged += new System.EventHandler(this.Form1_SizeChanged);
            this.Painel1.ResumeLayout(false);
            this.Painel3.ResumeLayout(false);
            this.Painel3.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
