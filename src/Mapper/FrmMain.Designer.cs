namespace Mapper
{
    partial class FrmMain
    {
        /// <summary>
        /// Variabile di progettazione necessaria.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Pulire le risorse in uso.
        /// </summary>
        /// <param name="disposing">ha valore true se le risorse gestite devono essere eliminate, false in caso contrario.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Codice generato da Progettazione Windows Form

        /// <summary>
        /// Metodo necessario per il supporto della finestra di progettazione.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.dataSetExcel = new System.Data.DataSet();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolStripBtnSalva = new System.Windows.Forms.ToolStripButton();
            this.toolStripBtnImpostazioni = new System.Windows.Forms.ToolStripButton();
            this.toolStripBtnEsci = new System.Windows.Forms.ToolStripButton();
            this.lblStrutturaOrigine = new System.Windows.Forms.Label();
            this.dataGridViewExcel = new System.Windows.Forms.DataGridView();
            this.tabCtrlStruttura = new System.Windows.Forms.TabControl();
            this.imgList = new System.Windows.Forms.ImageList(this.components);
            this.txtCampoStruttura = new System.Windows.Forms.TextBox();
            this.tmpDataGrid = new System.Windows.Forms.DataGridView();
            this.button1 = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.dataSetExcel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewExcel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.tmpDataGrid)).BeginInit();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // dataSetExcel
            // 
            this.dataSetExcel.DataSetName = "dataSetExcel";
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripBtnSalva,
            this.toolStripBtnImpostazioni,
            this.toolStripBtnEsci});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(1264, 25);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.toolStrip1_ItemClicked);
            // 
            // toolStripBtnSalva
            // 
            this.toolStripBtnSalva.Image = global::Mapper.Properties.Resources.prova;
            this.toolStripBtnSalva.Name = "toolStripBtnSalva";
            this.toolStripBtnSalva.Text = "Salva";
            this.toolStripBtnSalva.Click += new System.EventHandler(this.toolStripBtnSalva_Click);
            // 
            // toolStripBtnImpostazioni
            // 
            this.toolStripBtnImpostazioni.Image = global::Mapper.Properties.Resources.gear48;
            this.toolStripBtnImpostazioni.Name = "toolStripBtnImpostazioni";
            this.toolStripBtnImpostazioni.Text = "Impostazioni";
            this.toolStripBtnImpostazioni.Click += new System.EventHandler(this.toolStripBtnImpostazioni_Click);
            // 
            // toolStripBtnEsci
            // 
            this.toolStripBtnEsci.Image = global::Mapper.Properties.Resources.stop_16;
            this.toolStripBtnEsci.Name = "toolStripBtnEsci";
            this.toolStripBtnEsci.Text = "Esci";
            this.toolStripBtnEsci.Click += new System.EventHandler(this.toolStripBtnEsci_Click);
            // 
            // lblStrutturaOrigine
            // 
            this.lblStrutturaOrigine.AutoSize = true;
            this.lblStrutturaOrigine.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold);
            this.lblStrutturaOrigine.Location = new System.Drawing.Point(12, 30);
            this.lblStrutturaOrigine.Name = "lblStrutturaOrigine";
            this.lblStrutturaOrigine.Size = new System.Drawing.Size(0, 15);
            this.lblStrutturaOrigine.TabIndex = 1;
            // 
            // dataGridViewExcel
            // 
            this.dataGridViewExcel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dataGridViewExcel.Location = new System.Drawing.Point(12, 50);
            this.dataGridViewExcel.Name = "dataGridViewExcel";
            this.dataGridViewExcel.Size = new System.Drawing.Size(1240, 300);
            this.dataGridViewExcel.TabIndex = 2;
            this.dataGridViewExcel.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridViewExcel_CellContentClick);
            this.dataGridViewExcel.GiveFeedback += new System.Windows.Forms.GiveFeedbackEventHandler(this.dataGridViewExcel_GiveFeedback);
            // 
            // tabCtrlStruttura
            // 
            this.tabCtrlStruttura.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tabCtrlStruttura.DrawMode = System.Windows.Forms.TabDrawMode.OwnerDrawFixed;
            this.tabCtrlStruttura.Location = new System.Drawing.Point(12, 356);
            this.tabCtrlStruttura.Name = "tabCtrlStruttura";
            this.tabCtrlStruttura.Size = new System.Drawing.Size(1240, 320);
            this.tabCtrlStruttura.TabIndex = 3;
            this.tabCtrlStruttura.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.tabCtrlStruttura_DrawItem);
            this.tabCtrlStruttura.SelectedIndexChanged += new System.EventHandler(this.tabCtrlStruttura_SelectedIndexChanged);
            this.tabCtrlStruttura.Click += new System.EventHandler(this.tabCtrlStruttura_Click);
            // 
            // imgList
            // 
            this.imgList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.imgList.ImageSize = new System.Drawing.Size(16, 16);
            this.imgList.Images.Add(global::Mapper.Properties.Resources.stop_16);
            this.imgList.Images.Add(global::Mapper.Properties.Resources.prova);
            this.imgList.Images.Add(global::Mapper.Properties.Resources.gear48);
            // 
            // txtCampoStruttura
            // 
            this.txtCampoStruttura.Location = new System.Drawing.Point(0, 0);
            this.txtCampoStruttura.Name = "txtCampoStruttura";
            this.txtCampoStruttura.Size = new System.Drawing.Size(100, 20);
            this.txtCampoStruttura.Visible = false;
            // 
            // tmpDataGrid
            // 
            this.tmpDataGrid.Location = new System.Drawing.Point(0, 0);
            this.tmpDataGrid.Name = "tmpDataGrid";
            this.tmpDataGrid.Size = new System.Drawing.Size(100, 50);
            this.tmpDataGrid.Visible = false;
            this.tmpDataGrid.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.tmpDataGrid_CellContentClick);
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(0, 0);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.Text = "button1";
            this.button1.Visible = false;
            this.button1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.button1_MouseDown);
            // 
            // FrmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1264, 688);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.tmpDataGrid);
            this.Controls.Add(this.txtCampoStruttura);
            this.Controls.Add(this.tabCtrlStruttura);
            this.Controls.Add(this.dataGridViewExcel);
            this.Controls.Add(this.lblStrutturaOrigine);
            this.Controls.Add(this.toolStrip1);
            this.KeyPreview = true;
            this.Name = "FrmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Mapper";
            this.Activated += new System.EventHandler(this.FrmMain_Activated);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FrmMain_FormClosing);
            this.Load += new System.EventHandler(this.FrmMain_Load);
            this.Shown += new System.EventHandler(this.FrmMain_Shown);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FrmMain_KeyDown);
            ((System.ComponentModel.ISupportInitialize)(this.dataSetExcel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridViewExcel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.tmpDataGrid)).EndInit();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton toolStripBtnSalva;
        private System.Windows.Forms.ToolStripButton toolStripBtnImpostazioni;
        private System.Windows.Forms.ToolStripButton toolStripBtnEsci;
        private System.Windows.Forms.Label lblStrutturaOrigine;
        private System.Windows.Forms.TextBox txtCampoStruttura;
        private System.Windows.Forms.DataGridView tmpDataGrid;
        private System.Windows.Forms.Button button1;
    }
}
