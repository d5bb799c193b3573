/*
 * Builds a fixed-size dialog in code: a group box holding a column list, two condition and value
 * pairs joined by an optional logical operator, and Save, Delete and Cancel buttons. The caller
 * fills the public fields and calls SetLog before showing it. Load then fills the column list and,
 * when editing a rule that exists, copies that row into the controls. Save either creates or
 * updates the row for the tag, and Delete removes it. Both set FrmMain._bForzaSalvataggio and
 * close with OK, while Cancel closes with Cancel.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using VelveDex;

namespace Mapper
{
    /// <summary>
    /// Dialog for the conditional rule of one structure field. It works on the _dtRegoleCampi
    /// instance handed in by FrmMain, one row per rule keyed by the field tag. Mapper only stores
    /// the rules (FieldRules sheet); it does not evaluate them.
    /// </summary>
    public class FrmRegola : Form
    {
        /// <summary>
        /// _TipoOperazione holds one of these values as an Int32. Load compares it with Modifica
        /// and casts it back to log the name.
        /// </summary>
        public enum TipoOperazione { Nuova, Modifica }

        // Colonne del foglio: le etichette sono i valori della prima riga
        public DataTable _dtNomeColonne;
        public string _CaptionGroupBoxRegola;
        public Int32 _TipoOperazione;
        // "TagXML|presente" oppure "TagXML|assente"
        public string _TagIdentificativoRegola;
        public DataTable _dtRegoleCampi;

        /// <summary>
        /// Both condition lists take these items, but Load preselects only the first list, so
        /// cmbCondizione2 starts empty.
        /// </summary>
        private static readonly string[] CONDIZIONI = { "=", "<>", ">", ">=", "<", "<=" };
        /// <summary>
        /// The empty first item is the one Load selects, which gives a rule with a single
        /// condition.
        /// </summary>
        private static readonly string[] OPERATORI_LOGICI = { "", "AND", "OR" };

        private Log _Registratore;
        private GroupBox grpRegola;
        private ComboBox cmbColonnaRegola;
        private ComboBox cmbCondizione1;
        private TextBox txtValore1;
        private ComboBox cmbOperatoreLogico;
        private ComboBox cmbCondizione2;
        private TextBox txtValore2;
        private Button btnSalva;
        private Button btnElimina;
        private Button btnAnnulla;

        public FrmRegola()
        {
            InitializeComponent();
        }

        public void SetLog(Log registratore)
        {
            _Registratore = registratore;
        }

        private void InitializeComponent()
        {
            grpRegola = new GroupBox();
            grpRegola.Location = new Point(12, 12);
            grpRegola.Size = new Size(460, 170);

            cmbColonnaRegola = AggiungiCombo("Colonna", 25, 150, new string[0]);
            cmbCondizione1 = AggiungiCombo("Condizione", 60, 60, CONDIZIONI);
            txtValore1 = AggiungiTesto(60);
            cmbOperatoreLogico = AggiungiCombo("Operatore logico", 95, 60, OPERATORI_LOGICI);
            cmbCondizione2 = AggiungiCombo("Condizione", 130, 60, CONDIZIONI);
            txtValore2 = AggiungiTesto(130);

            btnSalva = AggiungiBottone("&Salva", 12);
            btnElimina = AggiungiBottone("&Elimina", 172);
            btnAnnulla = AggiungiBottone("&Annulla", 332);
            btnSalva.Click += new EventHandler(btnSalva_Click);
            btnElimina.Click += new EventHandler(btnElimina_Click);
            btnAnnulla.Click += new EventHandler(btnAnnulla_Click);

            Controls.Add(grpRegola);
            AcceptButton = btnSalva;
            CancelButton = btnAnnulla;
            ClientSize = new Size(484, 235);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Regola campo";
            Load += new EventHandler(FrmRegola_Load);
        }

        /// <summary>
        /// The label sits 3 pixels lower to line its text up with the combo. DropDownList limits
        /// the choice to the listed items.
        /// </summary>
        private ComboBox AggiungiCombo(string sEtichetta, int y, int nLarghezza, string[] sVoci)
        {
            Label lbl = new Label();
            lbl.Text = sEtichetta;
            lbl.Location = new Point(10, y + 3);
            lbl.Size = new Size(110, 16);
            ComboBox cmb = new ComboBox();
            cmb.DropDownStyle = ComboBoxStyle.DropDownList;
            cmb.Items.AddRange(sVoci);
            cmb.Location = new Point(125, y);
            cmb.Size = new Size(nLarghezza, 23);
            grpRegola.Controls.Add(lbl);
            grpRegola.Controls.Add(cmb);
            return cmb;
        }

        private TextBox AggiungiTesto(int y)
        {
            TextBox txt = new TextBox();
            txt.Location = new Point(195, y);
            txt.Size = new Size(250, 20);
            grpRegola.Controls.Add(txt);
            return txt;
        }

        /// <summary>
        /// Buttons sit below the group box, which ends at y 182. They are 140 wide at x 12, 172 and
        /// 332, leaving 20-pixel gaps.
        /// </summary>
        private Button AggiungiBottone(string sTesto, int x)
        {
            Button btn = new Button();
            btn.Text = sTesto;
            btn.Location = new Point(x, 195);
            btn.Size = new Size(140, 28);
            Controls.Add(btn);
            return btn;
        }

        /// <summary>
        /// Keeps only the text before the first '|'. For example, "Importo|presente" and
        /// "Importo|assente" both give "Importo", so they share one rule row.
        /// </summary>
        private string TagRegola()
        {
            return _TagIdentificativoRegola.Split('|')[0];
        }

        /// <summary>
        /// Linear scan that returns the first row whose Tag matches, or null when none does.
        /// </summary>
        private DataRow TrovaRegola()
        {
            foreach (DataRow drRiga in _dtRegoleCampi.Rows)
            {
                if (drRiga["Tag"].ToString().Equals(TagRegola()))
                    return drRiga;
            }
            return null;
        }

        private void FrmRegola_Load(object sender, EventArgs e)
        {
            grpRegola.Text = _CaptionGroupBoxRegola;
            // The column index stored with the rule is the position of the label in this list.
            for (int i = 0; i < _dtNomeColonne.Columns.Count; i++)
                cmbColonnaRegola.Items.Add(_dtNomeColonne.Rows[0][i].ToString());
            // These defaults are set before any stored rule is loaded, so the stored values
            // override them.
            cmbCondizione1.SelectedIndex = 0;
            cmbOperatoreLogico.SelectedIndex = 0;

            DataRow drRegola = TrovaRegola();
            // The same flag decides whether the row is loaded. A Nuova call on a tag that already
            // has a rule opens blank, yet Save overwrites that row.
            btnElimina.Visible = _TipoOperazione == (Int32)TipoOperazione.Modifica && drRegola != null;
            if (btnElimina.Visible)
            {
                Int32 iIndice;
                // An unparsable index, or one past the current column count, leaves the column
                // unselected, so Save refuses until one is picked.
                if (Int32.TryParse(drRegola["Indice Colonna Regola"].ToString(), out iIndice) && iIndice < cmbColonnaRegola.Items.Count)
                    cmbColonnaRegola.SelectedIndex = iIndice;
                cmbCondizione1.Text = drRegola["Condizione1"].ToString();
                txtValore1.Text = drRegola["Valore1"].ToString();
                cmbOperatoreLogico.Text = drRegola["Operatore Logico"].ToString();
                cmbCondizione2.Text = drRegola["Condizione2"].ToString();
                txtValore2.Text = drRegola["Valore2"].ToString();
            }
            // Needs SetLog to have been called first.
            _Registratore.Write("FrmRegola " + (TipoOperazione)_TipoOperazione + " regola " + _TagIdentificativoRegola);
        }

        private void btnSalva_Click(object sender, EventArgs e)
        {
            // Only the column is required; conditions and values may be left empty.
            if (cmbColonnaRegola.SelectedIndex < 0)
            {
                MessageBox.Show("Selezionare la colonna della regola.", "Mapper", MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            // Find-or-add keeps one row per tag. The new row joins the table before its fields are
            // written.
            DataRow drRegola = TrovaRegola();
            if (drRegola == null)
            {
                drRegola = _dtRegoleCampi.NewRow();
                _dtRegoleCampi.Rows.Add(drRegola);
            }
            drRegola["Nome Campo"] = _CaptionGroupBoxRegola;
            drRegola["Tag"] = TagRegola();
            drRegola["Colonna Regola"] = cmbColonnaRegola.Text;
            // Load reselects the column by this index, not by the label stored above.
            drRegola["Indice Colonna Regola"] = cmbColonnaRegola.SelectedIndex.ToString();
            drRegola["Condizione1"] = cmbCondizione1.Text;
            drRegola["Valore1"] = txtValore1.Text;
            drRegola["Operatore Logico"] = cmbOperatoreLogico.Text;
            drRegola["Condizione2"] = cmbCondizione2.Text;
            drRegola["Valore2"] = txtValore2.Text;
            _Registratore.Write("FrmRegola salvo la regola " + TagRegola());
            // Static flag read by FrmMain to require saving.
            FrmMain._bForzaSalvataggio = true;
            DialogResult = DialogResult.OK;
        }

        private void btnElimina_Click(object sender, EventArgs e)
        {
            // Answering No leaves both the rule and the dialog open.
            if (MessageBox.Show("Vuoi eliminare la regola ?", "Mapper", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                // Removed, not marked deleted, so later ItemArray reads never meet a deleted row.
                _dtRegoleCampi.Rows.Remove(TrovaRegola());
                _Registratore.Write("FrmRegola elimino la regola " + TagRegola());
                FrmMain._bForzaSalvataggio = true;
                DialogResult = DialogResult.OK;
            }
        }

        private void btnAnnulla_Click(object sender, EventArgs e)
        {
            // Leaves _dtRegoleCampi untouched.
            DialogResult = DialogResult.Cancel;
        }
    }
}
