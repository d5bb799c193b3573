/*
 * Builds the fixed input controls and the Save and Exit buttons on three pages of
 * tabCtrlStruttura: "Movimenti", "Bilancio" and "Dati Raggiva". Each method looks up its page by
 * key and adds a header check box, plus a label and a text box for the number of rows to skip. It
 * fills them from form fields such as _bPrimaRigaIntestazioni and _nNumeroRigheIntestazione, then
 * adds buttons wired to the shared btnCampoStruttura_Click handler. The mode in _sTipoOperazione
 * sets what the user can do: "V" disables the inputs, and on the Movimenti and Raggiva pages "M"
 * is what adds a Save button. Any exception is written to _Registratore and swallowed, so a
 * failure leaves on the page whatever controls were added before it.
 */
using System;
using System.Windows.Forms;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using System.Data;
using System.Drawing;
using VelveDex;
using BorderStyle = System.Windows.Forms.BorderStyle;

namespace Mapper
{
    public partial class FrmMain : Form
    {
        //--------------------------------------------------
        private void AggiungiTextBoxFissiEconti()
        {
            // Builds the "Movimenti" page. If no page has the key "Movimenti", the indexer returns
            // null and the first tb.Controls access throws. The catch logs it, and no control has
            // been added by then. Calling the method twice adds a second set of controls with the
            // same names.
            try
            {
                // The dashed line and the "entro"/"esco" entries bracket this method's messages in
                // the log, so a missing "esco" line marks a run that ended in the catch.
                _Registratore.Write("\t---------------------------------------------------------------------------------");
                _Registratore.Write("\tAggiungiTextBoxFissiEconti entro");
                TabPage tb = tabCtrlStruttura.TabPages["Movimenti"];

                // col, iRiga and indice_txt feed one grid formula shared by both buttons: x = col
                // * nLarghezzaColonna + 5 and y = 40 + (iRiga + indice_txt) * 55 - 10.
                int col;
                int nLarghezzaBottone = 170;
                int nLarghezzaColonna = 205;
                int iRiga;

                int indice_txt;
                #region Intestazione check box
                // The name "chkIntestazioneFoglio" repeats on all three pages, so any lookup by
                // name has to be scoped to one page. A Controls.Find over the whole form would
                // return one match for each page built.
                CheckBox cbx = new CheckBox();
                cbx.Name = "chkIntestazioneFoglio";
                cbx.Text = "Intestazione foglio ";
                cbx.Tag = "Presenza intestazione";

                cbx.Size = new Size(155, 20);
                cbx.Location = new Point(10, 20);
                // Every check box in this file shares these two handlers, so the sender is the
                // only thing that tells them apart.
                cbx.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
                cbx.Click += new System.EventHandler(this.checkBox1_Click);

                tb.Controls.Add(cbx);
                _Registratore.Write(string.Format("\t\t aggiungo la checkbox " + cbx.Name + " al tab " + tb.Name.ToString()));

                // ToUpper makes the mode test case-insensitive, so "v" disables the box as well. A
                // null _sTipoOperazione throws here and ends the method through the catch, with
                // the check box already on the page.
                if (_sTipoOperazione.ToUpper().CompareTo("V") == 0)
                {
                    cbx.Enabled = false;
                }

                Label lbl = new Label();
                lbl.Name = "lblNumeroRigheIntestazione";
                lbl.TextAlign = ContentAlignment.BottomLeft;
                lbl.Text = "Numero righe da non considerare";
                lbl.Size = new Size(315, 16);
                // The label and text box sit at x = 6 + 205 = 211, in line with the Save button (x = 210),
                // stacked at y 20 and 45.
                lbl.Location = new Point(6 + nLarghezzaColonna, 20);
                lbl.Visible = true;

                tb.Controls.Add(lbl);
                _Registratore.Write(string.Format("\t\t aggiungo la label " + lbl.Name + " al tab " + tb.Name.ToString()));

                TextBox txt = new TextBox();
                txt.Name = "txtNumeroRigheIntestazione";

                txt.BorderStyle = BorderStyle.Fixed3D;
                txt.Size = new Size(115, 20);
                txt.Location = new Point(6 + nLarghezzaColonna, 45);
                txt.BackColor = SystemColors.Window;
                txt.Visible = true;

                // The three appends build the string "facoltativo|numerorigheintestazione|".
                // Object plus string concatenates, so Tag ends up as a string of three
                // pipe-separated parts, the last one empty.
                txt.Tag = "facoltativo";
                txt.Tag += "|" + "numerorigheintestazione";
                txt.Tag += "|";

                tb.Controls.Add(txt);
                _Registratore.Write(string.Format("\t\t aggiungo il txt " + txt.Name + " al tab " + tb.Name.ToString()));

                if (_sTipoOperazione.ToUpper().CompareTo("V") == 0)
                {
                    txt.Enabled = false;
                }

                #endregion

                // The values are loaded after the handlers are attached. Setting Checked to true
                // therefore raises CheckedChanged and runs checkBox1_CheckedChanged while the page
                // is still being built. A false value raises nothing, since a new box starts
                // unchecked.
                cbx.Checked = _bPrimaRigaIntestazioni;
                // The count is shown as plain text, for example 2 becomes "2". Nothing here limits
                // later input to digits.
                txt.Text = _nNumeroRigheIntestazione.ToString();
                #region pulsanti
                Button btn = new Button();
                ToolTip oHlp = new ToolTip();

                // Save is configured and added only in mode "M". In "N", "V" or any other mode,
                // this button and tool tip are replaced below, and the page gets only Exit.
                if (_sTipoOperazione.ToUpper().CompareTo("M") == 0)
                {
                    btn.Name = "btnsalvaeconto";
                    btn.Text = "&Salva";
                    // Both buttons use the same bold 9-point font; the byte 0 is the GDI character
                    // set argument.
                    btn.Font = new Font("Microsoft Sans Serif", 9.0f, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
                    btn.FlatStyle = FlatStyle.Flat;
                    btn.FlatAppearance.BorderSize = 1;
                    btn.FlatAppearance.BorderColor = Color.Black;


                    col = 1;
                    iRiga = 4;
                    indice_txt = 0;
                    // Save button position for col 1, iRiga 4, indice_txt 0: x = 1 * 205 + 5 = 210, y
                    // = 40 + (4 + 0) * 55 - 10 = 250. The Exit button uses the same formula, so
                    // both sit on one row.
                    btn.Location = new Point(col * nLarghezzaColonna + 5, 40 + (iRiga + indice_txt) * 55 - 10);
                    btn.Size = new Size(nLarghezzaBottone, 30);
                    btn.UseVisualStyleBackColor = true;
                    btn.BackColor = SystemColors.Control;
                    btn.Visible = true;
                    // Save and Exit share btnCampoStruttura_Click, so the handler can distinguish
                    // them only through the sender.
                    btn.Click += new EventHandler(this.btnCampoStruttura_Click);

                    oHlp.BackColor = Color.FromKnownColor(KnownColor.Info);
                    // Setting AutomaticDelay to 10 also sets InitialDelay to 10 ms, ReshowDelay to
                    // 2 ms and AutoPopDelay to 100 ms. AutoPopDelay is assigned next so the tip
                    // stays up for 10 seconds; swapping these two lines would cut that back to 100
                    // ms.
                    oHlp.AutomaticDelay = 10;
                    oHlp.AutoPopDelay = 10000;
                    oHlp.UseFading = true;
                    oHlp.UseAnimation = true;
                    oHlp.SetToolTip(btn, "Salva");

                    tb.Controls.Add(btn);
                    // DoEvents processes pending window messages before Exit is built, so the new
                    // Save button can paint. Other queued handlers may also run at this point.
                    Application.DoEvents();
                }

                btn = new Button();
                btn.Name = "btnescieconto";
                btn.Text = "&Esci";
                btn.Font = new Font("Microsoft Sans Serif", 9.0f, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
                btn.FlatStyle = FlatStyle.Flat;
                btn.FlatAppearance.BorderSize = 1;
                btn.FlatAppearance.BorderColor = Color.Black;


                col = 3;
                iRiga = 4;
                indice_txt = 0;
                // Exit button in column 3: x = 3 * 205 + 5 = 620, y = 250, on the same row as Save
                // at x = 210. With width nLarghezzaBottone = 170, Save spans x 210 to 380, which leaves a gap
                // before Exit.
                btn.Location = new Point(col * nLarghezzaColonna + 5, 40 + (iRiga + indice_txt) * 55 - 10);
                btn.Size = new Size(nLarghezzaBottone, 30);
                btn.UseVisualStyleBackColor = true;
                btn.BackColor = SystemColors.Control;
                // Exit stays visible and enabled in every mode, including "V".
                btn.Visible = true;
                btn.Click += new EventHandler(btnCampoStruttura_Click);


                oHlp = new ToolTip();
                oHlp.BackColor = Color.FromKnownColor(KnownColor.Info);
                oHlp.AutomaticDelay = 10;
                oHlp.AutoPopDelay = 10000;
                oHlp.UseFading = true;
                oHlp.UseAnimation = true;
                oHlp.SetToolTip(btn, "Esci");

                tb.Controls.Add(btn);
                #endregion

                _Registratore.Write("\tAggiungiTextBoxFissiEconti esco");
                _Registratore.Write("\t---------------------------------------------------------------------------------");

            }
            catch (System.Exception e)
            {
                // The exception text goes only to the log. The caller gets no signal, and the page
                // keeps the controls added before the failure.
                _Registratore.Write(string.Format("AggiungiTextBoxFissiEconti " + e.ToString()));
            }
        }
        /// <summary>
        /// Builds the "Bilancio" page. It has the header check box and rows-to-skip field, two
        /// balance options, a combo box of sheet names from _dtSheetName, and Save and Exit
        /// buttons. The header check box sits at y 45 instead of 20, because the top row (y 10 to
        /// 14) holds the sheet selector and the two option boxes. If the "Bilancio" key is missing,
        /// the same null lookup ends the method in the catch before anything is added.
        /// </summary>
        private void AggiungiTextBoxFissiBilancio()
        {
            try
            {
                _Registratore.Write("\t---------------------------------------------------------------------------------");
                _Registratore.Write("\tAggiungiTextBoxFissiBilancio entro");
                TabPage tb = tabCtrlStruttura.TabPages["Bilancio"];

                int col;
                int nLarghezzaBottone = 170;
                int nLarghezzaColonna = 205;
                int iRiga;

                int indice_txt;
                #region Intestazione check box
                CheckBox cbx = new CheckBox();
                cbx.Name = "chkIntestazioneFoglio";
                cbx.Text = "Intestazione foglio ";
                cbx.Tag = "Presenza intestazione";

                cbx.Size = new Size(155, 20);
                // The second row is traced as follows: the check box is at x 10, the label spans x
                // 165 to 365, and the text box starts at x 365, so the label ends exactly where
                // the field begins.
                cbx.Location = new Point(10, 45);
                cbx.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
                cbx.Click += new System.EventHandler(this.checkBox1_Click);

                tb.Controls.Add(cbx);
                _Registratore.Write(string.Format("\t\t aggiungo la checkbox " + cbx.Name + " al tab " + tb.Name.ToString()));

                if (_sTipoOperazione.ToUpper().CompareTo("V") == 0)
                {
                    cbx.Enabled = false;
                }


                // The split and inversion boxes share the checkBox1 handlers with the header box.
                // Their states come from _bSplitCodiceDescrizioneConto and
                // _bInversioneSegnoDareAvere further down.
                CheckBox cbxSplit = new CheckBox();
                cbxSplit.Name = "chkSplitCodiceConto";
                cbxSplit.Text = "Split codice descrizione conto ";
                cbxSplit.Tag = "split codice conto descrizione";

                cbxSplit.Size = new Size(195, 20);
                // The top row is traced as follows: the label covers x 4 to 169, the combo box x
                // 170 to 335, this box x 365 to 560, and the inversion box starts at x 600.
                cbxSplit.Location = new Point(365, 14);
                cbxSplit.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
                cbxSplit.Click += new System.EventHandler(this.checkBox1_Click);

                tb.Controls.Add(cbxSplit);
                _Registratore.Write(string.Format("\t\t aggiungo la checkbox " + cbxSplit.Name + " al tab " + tb.Name.ToString()));

                // The same mode test as the header box: in "V" both option boxes show their stored
                // state but cannot be changed.
                if (_sTipoOperazione.ToUpper().CompareTo("V") == 0)
                {
                    cbxSplit.Enabled = false;
                }

                CheckBox cbxInversione = new CheckBox();
                cbxInversione.Name = "chkInversioneSegnoDareAvere";
                cbxInversione.Text = "Inversione segno Dare/Avere ";
                cbxInversione.Tag = "inversione segno dare avere";

                cbxInversione.Size = new Size(195, 20);
                cbxInversione.Location = new Point(600, 14);
                cbxInversione.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
                cbxInversione.Click += new System.EventHandler(this.checkBox1_Click);

                tb.Controls.Add(cbxInversione);
                _Registratore.Write(string.Format("\t\t aggiungo la checkbox " + cbxInversione.Name + " al tab " + tb.Name.ToString()));

                if (_sTipoOperazione.ToUpper().CompareTo("V") == 0)
                {
                    cbxInversione.Enabled = false;
                }

                Label lbl = new Label();
                lbl.Name = "lblNumeroRigheIntestazione";
                lbl.TextAlign = ContentAlignment.BottomLeft;
                lbl.Text = "Numero righe da non considerare";
                lbl.Size = new Size(200, 16);
                lbl.Location = new Point(170 - 5, 45);
                lbl.Visible = true;

                tb.Controls.Add(lbl);
                _Registratore.Write(string.Format("\t\t aggiungo la label " + lbl.Name + " al tab " + tb.Name.ToString()));

                TextBox txt = new TextBox();
                txt.Name = "txtNumeroRigheIntestazione";

                txt.BorderStyle = BorderStyle.Fixed3D;
                // At 20 pixels wide, the text box shows only a digit or two; the stored value is
                // not limited by this width.
                txt.Size = new Size(20, 20);
                txt.Location = new Point(365, 45);
                txt.BackColor = SystemColors.Window;
                txt.Visible = true;

                txt.Tag = "facoltativo";
                txt.Tag += "|" + "numerorigheintestazione";
                txt.Tag += "|";

                tb.Controls.Add(txt);
                _Registratore.Write(string.Format("\t\t aggiungo il txt " + txt.Name + " al tab " + tb.Name.ToString()));

                if (_sTipoOperazione.ToUpper().CompareTo("V") == 0)
                {
                    txt.Enabled = false;
                }


                #endregion
                #region Intestazione label
                lbl = new Label();
                lbl.Name = "lblSelFoglioBilancio";
                lbl.TextAlign = ContentAlignment.BottomLeft;
                lbl.Text = "Selezione foglio dati bilancio";
                lbl.Size = new Size(165, 16);
                lbl.Location = new Point(4, 14);

                tb.Controls.Add(lbl);
                _Registratore.Write(string.Format("\t\t aggiungo la label " + lbl.Name + " al tab " + tb.Name.ToString()));

                ComboBox cmb = new ComboBox();
                cmb.Name = "cmbSelFoglioBilancio";

                // Each item is the first column of a row of _dtSheetName, in table order. An empty
                // table leaves the combo box with no items. A null table throws here, after the
                // check boxes, label and text box are already on the page.
                foreach (DataRow dr in _dtSheetName.Rows)
                {
                    cmb.Items.Add(dr.ItemArray[0].ToString());
                }

                cmb.AutoCompleteMode = AutoCompleteMode.Suggest;
                // DropDownList lets the user pick only an existing sheet name and never type a new
                // one.
                cmb.DropDownStyle = ComboBoxStyle.DropDownList;
                cmb.Tag = "selezione foglio dati bilancio";
                // Click and SelectedIndexChanged go to the cmbFoglioBilancio handlers, not to the
                // shared check box handlers.
                cmb.Click += new System.EventHandler(this.cmbFoglioBilancio_Click);
                cmb.SelectedIndexChanged += new System.EventHandler(this.cmbFoglioBilancio_SelectedIndexChanged);

                cmb.Size = new Size(165, 23);
                cmb.Location = new Point(170, 10);


                tb.Controls.Add(cmb);
                _Registratore.Write(string.Format("\t\t aggiungo la combobox " + cmb.Name + " al tab " + tb.Name.ToString()));

                #endregion


                // As on the other pages, each of these boxes that is set to true raises its
                // CheckedChanged, because the handlers are already attached.
                cbx.Checked = _bPrimaRigaIntestazioni;
                txt.Text = _nNumeroRigheIntestazione.ToString();

                cbxSplit.Checked = _bSplitCodiceDescrizioneConto;
                cbxInversione.Checked = _bInversioneSegnoDareAvere;


                // In DropDownList style, assigning Text selects the item whose text matches
                // _sNomeFoglioDatiBilancio. When a match is found, SelectedIndexChanged runs
                // cmbFoglioBilancio_SelectedIndexChanged during construction.
                cmb.Text = _sNomeFoglioDatiBilancio;

                #region pulsanti
                // On this page Save is built whatever the mode, unlike the Movimenti and Raggiva
                // pages, where it exists only in "M".
                Button btn = new Button();
                ToolTip oHlp = new ToolTip();

                btn.Name = "btnsalvabilancio";
                btn.Text = "&Salva";
                btn.Font = new Font("Microsoft Sans Serif", 9.0f, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
                btn.FlatStyle = FlatStyle.Flat;
                btn.FlatAppearance.BorderSize = 1;
                btn.FlatAppearance.BorderColor = Color.Black;


                col = 1;
                iRiga = 4;
                indice_txt = 0;
                // Same placement as the ledger tab: Save at (210, 250). Here Save is added in
                // modes "N" and "M" alike, but hidden in view mode "V", as the toolbar Save is.
                btn.Location = new Point(col * nLarghezzaColonna + 5, 40 + (iRiga + indice_txt) * 55 - 10);
                btn.Size = new Size(nLarghezzaBottone, 30);
                btn.UseVisualStyleBackColor = true;
                btn.BackColor = SystemColors.Control;
                btn.Visible = _sTipoOperazione.ToUpper().CompareTo("V") != 0;
                btn.Click += new EventHandler(this.btnCampoStruttura_Click);

                oHlp.BackColor = Color.FromKnownColor(KnownColor.Info);
                oHlp.AutomaticDelay = 10;
                oHlp.AutoPopDelay = 10000;
                oHlp.UseFading = true;
                oHlp.UseAnimation = true;
                oHlp.SetToolTip(btn, "Salva");

                tb.Controls.Add(btn);
                // DoEvents runs even when Save is hidden, so pending messages are processed at
                // this point in every mode.
                Application.DoEvents();

                btn = new Button();
                btn.Name = "btnescibilancio";
                btn.Text = "&Esci";
                btn.Font = new Font("Microsoft Sans Serif", 9.0f, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
                btn.FlatStyle = FlatStyle.Flat;
                btn.FlatAppearance.BorderSize = 1;
                btn.FlatAppearance.BorderColor = Color.Black;


                col = 3;
                iRiga = 4;
                indice_txt = 0;
                // Exit at (620, 250), on the same row as Save, by the same formula as on the
                // Movimenti page.
                btn.Location = new Point(col * nLarghezzaColonna + 5, 40 + (iRiga + indice_txt) * 55 - 10);
                btn.Size = new Size(nLarghezzaBottone, 30);
                btn.UseVisualStyleBackColor = true;
                btn.BackColor = SystemColors.Control;
                btn.Visible = true;
                btn.Click += new EventHandler(this.btnCampoStruttura_Click);


                oHlp = new ToolTip();
                oHlp.BackColor = Color.FromKnownColor(KnownColor.Info);
                oHlp.AutomaticDelay = 10;
                oHlp.AutoPopDelay = 10000;
                oHlp.UseFading = true;
                oHlp.UseAnimation = true;
                oHlp.SetToolTip(btn, "Esci");

                tb.Controls.Add(btn);
                #endregion

                _Registratore.Write("\tAggiungiTextBoxFissiBilancio esco");
                _Registratore.Write("\t---------------------------------------------------------------------------------");

            }
            catch (System.Exception e)
            {
                // Logged and swallowed as on the Movimenti page. A partial page stays on screen if
                // the failure comes midway.
                _Registratore.Write(string.Format("AggiungiTextBoxFissiEconti " + e.ToString()));
            }
        }


        /// <summary>
        /// Builds the "Dati Raggiva" page with the same layout, names and mode rules as the
        /// Movimenti page. Only the page key, the button names "btnsalvaraggiva" and
        /// "btnesciraggiva", and the log text differ. It reads the same _bPrimaRigaIntestazioni and
        /// _nNumeroRigheIntestazione fields, so all three pages start with the same header
        /// settings.
        /// </summary>
        private void AggiungiTextBoxFissiRaggIva()
        {
            try
            {
                _Registratore.Write("\t---------------------------------------------------------------------------------");
                _Registratore.Write("\tAggiungiTextBoxFissiRaggIva entro");
                TabPage tb = tabCtrlStruttura.TabPages["Dati Raggiva"];

                int col;
                int nLarghezzaBottone = 170;
                int nLarghezzaColonna = 205;
                int iRiga;

                int indice_txt;
                #region Intestazione check box
                CheckBox cbx = new CheckBox();
                cbx.Name = "chkIntestazioneFoglio";
                cbx.Text = "Intestazione foglio ";
                cbx.Tag = "Presenza intestazione";

                cbx.Size = new Size(155, 20);
                cbx.Location = new Point(10, 20);
                cbx.CheckedChanged += new System.EventHandler(this.checkBox1_CheckedChanged);
                cbx.Click += new System.EventHandler(this.checkBox1_Click);

                tb.Controls.Add(cbx);
                _Registratore.Write(string.Format("\t\t aggiungo la checkbox " + cbx.Name + " al tab " + tb.Name.ToString()));

                if (_sTipoOperazione.ToUpper().CompareTo("V") == 0)
                {
                    cbx.Enabled = false;
                }

                Label lbl = new Label();
                lbl.Name = "lblNumeroRigheIntestazione";
                lbl.TextAlign = ContentAlignment.BottomLeft;
                lbl.Text = "Numero righe da non considerare";
                lbl.Size = new Size(315, 16);
                // The label and text box sit at x 211, with y 20 and y 45, matching the Movimenti
                // page.
                lbl.Location = new Point(6 + nLarghezzaColonna, 20);
                lbl.Visible = true;

                tb.Controls.Add(lbl);
                _Registratore.Write(string.Format("\t\t aggiungo la label " + lbl.Name + " al tab " + tb.Name.ToString()));

                TextBox txt = new TextBox();
                txt.Name = "txtNumeroRigheIntestazione";

                txt.BorderStyle = BorderStyle.Fixed3D;
                txt.Size = new Size(115, 20);
                txt.Location = new Point(6 + nLarghezzaColonna, 45);
                txt.BackColor = SystemColors.Window;
                txt.Visible = true;

                // This is the same three-part tag, "facoltativo|numerorigheintestazione|", as on
                // the Movimenti page.
                txt.Tag = "facoltativo";
                txt.Tag += "|" + "numerorigheintestazione";
                txt.Tag += "|";

                tb.Controls.Add(txt);
                _Registratore.Write(string.Format("\t\t aggiungo il txt " + txt.Name + " al tab " + tb.Name.ToString()));

                if (_sTipoOperazione.ToUpper().CompareTo("V") == 0)
                {
                    txt.Enabled = false;
                }

                #endregion

                // Setting Checked to true here also raises CheckedChanged during construction,
                // since the handler is attached above.
                cbx.Checked = _bPrimaRigaIntestazioni;
                txt.Text = _nNumeroRigheIntestazione.ToString();
                #region pulsanti
                Button btn = new Button();
                ToolTip oHlp = new ToolTip();

                // Save appears only in mode "M". In any other mode, this button is discarded below
                // and only Exit is added.
                if (_sTipoOperazione.ToUpper().CompareTo("M") == 0)
                {
                    btn.Name = "btnsalvaraggiva";
                    btn.Text = "&Salva";
                    btn.Font = new Font("Microsoft Sans Serif", 9.0f, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
                    btn.FlatStyle = FlatStyle.Flat;
                    btn.FlatAppearance.BorderSize = 1;
                    btn.FlatAppearance.BorderColor = Color.Black;


                    col = 1;
                    iRiga = 4;
                    indice_txt = 0;
                    // With col 1, iRiga 4 and indice_txt 0, Save lands at (210, 250).
                    btn.Location = new Point(col * nLarghezzaColonna + 5, 40 + (iRiga + indice_txt) * 55 - 10);
                    btn.Size = new Size(nLarghezzaBottone, 30);
                    btn.UseVisualStyleBackColor = true;
                    btn.BackColor = SystemColors.Control;
                    btn.Visible = true;
                    btn.Click += new EventHandler(this.btnCampoStruttura_Click);

                    oHlp.BackColor = Color.FromKnownColor(KnownColor.Info);
                    oHlp.AutomaticDelay = 10;
                    oHlp.AutoPopDelay = 10000;
                    oHlp.UseFading = true;
                    oHlp.UseAnimation = true;
                    oHlp.SetToolTip(btn, "Salva");

                    tb.Controls.Add(btn);
                    Application.DoEvents();
                }

                btn = new Button();
                btn.Name = "btnesciraggiva";
                btn.Text = "&Esci";
                btn.Font = new Font("Microsoft Sans Serif", 9.0f, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
                btn.FlatStyle = FlatStyle.Flat;
                btn.FlatAppearance.BorderSize = 1;
                btn.FlatAppearance.BorderColor = Color.Black;


                col = 3;
                iRiga = 4;
                indice_txt = 0;
                // Exit at (620, 250), in every mode.
                btn.Location = new Point(col * nLarghezzaColonna + 5, 40 + (iRiga + indice_txt) * 55 - 10);
                btn.Size = new Size(nLarghezzaBottone, 30);
                btn.UseVisualStyleBackColor = true;
                btn.BackColor = SystemColors.Control;
                btn.Visible = true;
                btn.Click += new EventHandler(btnCampoStruttura_Click);


                oHlp = new ToolTip();
                oHlp.BackColor = Color.FromKnownColor(KnownColor.Info);
                oHlp.AutomaticDelay = 10;
                oHlp.AutoPopDelay = 10000;
                oHlp.UseFading = true;
                oHlp.UseAnimation = true;
                oHlp.SetToolTip(btn, "Esci");

                tb.Controls.Add(btn);
                #endregion

                _Registratore.Write("\tAggiungiTextBoxFissiRaggIva esco");
                _Registratore.Write("\t---------------------------------------------------------------------------------");

            }
            catch (System.Exception e)
            {
                // As in the other two methods, the error is only logged, and controls added before
                // it stay on the page.
                _Registratore.Write(string.Format("AggiungiTextBoxFissiRaggIva " + e.ToString()));
            }
        }
    }
}
