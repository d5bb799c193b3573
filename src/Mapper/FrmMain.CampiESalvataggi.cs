/*
 * Event handlers and save routines of the main form that map spreadsheet columns onto structure
 * fields. Delete buttons and rule buttons in the structure tabs are paired with their text boxes
 * through a shared name suffix. Rules live in the shared table _dtRegoleCampi, which is created on
 * first use, edited through FrmRegola and pruned when a field is cleared. Add-row buttons clone
 * the row-1 controls of a tab, and the checkbox handler switches between the header options and
 * multi-row invoice identification. The three save routines check the mapping, write rules into
 * the workbook, record the outcome in the outcome file and clear _bModificato.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using NPOI.HSSF.UserModel;
using VelveDex;
using BorderStyle = System.Windows.Forms.BorderStyle;

namespace Mapper
{
	public partial class FrmMain : Form
	{
		#region Constant definition
		/// <summary>
		/// Compared with _sContenutoFile in btnCampoStruttura_Click to choose how the grid column
		/// of a cleared field is found: by the first row's cell values for invoices, by column name
		/// otherwise.
		/// </summary>
		private const string FATTURE = "fattura";
		private const Int32 COL_NOME_FOGLIO_FATTURE = 10;
		private const Int32 COL_PRIMO_ULTIMO = 11;
		private const Int32 COL_NOME_FOGLIO_CLIENTI = 12;
		private const Int32 COL_MAX_WIDTH_DATAGRIDVIEW = 300;
		private const string ECONTI = "econti";
		private const string RAGGIVA = "raggiva";
		private const string BILANCIO = "bilancio";
		private const string MODELLO770 = "modello770";
		#endregion

		#region variabili di istanza
		public DataSet dataSetExcel;
		public DataGridView dataGridViewExcel;
		private TabControl tabCtrlStruttura;
		private ImageList imgList;
		/// <summary>
		/// Static workbook shared by the save routines: sheets are written into it, and
		/// SalvaModello770 also serialises it to disk.
		/// </summary>
		public static IWorkbook _wb;
		private string _sPathFileExcel;
		/// <summary>
		/// Overwritten on each successful save with "salvato" or, for an incomplete mapping,
		/// "salvatoincompleto".
		/// </summary>
		private string _sPathFileEsito;
		private string _sContenutoFile;
		public static Boolean _bFattureSuPiuRighe;
		/// <summary>
		/// When true, checking the header checkbox keeps the row count already in the text box
		/// instead of resetting it to 1.
		/// </summary>
		public static Boolean _bFoglioRulesVer2_0;
		/// <summary>
		/// Static log shared by all handlers; every catch block in this file writes the exception
		/// here and does not rethrow.
		/// </summary>
		private static Log _Registratore;
		/// <summary>
		/// Set to true when a field is cleared and back to false after a successful save.
		/// </summary>
		public static Boolean _bModificato;
		public static Boolean _bForzaSalvataggio;
		/// <summary>
		/// Switches the column list given to the rule dialog from column names to spreadsheet
		/// column letters.
		/// </summary>
		public static Boolean _bBilancio;
		private static DataTable _dtSheetName;
		/// <summary>
		/// Rule table shared with FrmRegola and with the balance-sheet writer; column 1 ("Tag")
		/// holds the key used to find a field's rule.
		/// </summary>
		private static DataTable _dtRegoleCampi;
		public static IWorkbook _wbModello770;
		public static Int32 _nNumeroRigheIntestazione;
		public static Boolean _bPrimaRigaIntestazioni;
		public static Boolean _bSplitCodiceDescrizioneConto;
		public static Boolean _bInversioneSegnoDareAvere;
		public static string _sNomeFoglioDatiBilancio;
		public static string _sNomeFoglioDatiModello770;
		private string _sTipoOperazione;
		private string _sPathFileXMLFepa;
		private string _sTipoFattura;
		private string _sNomeFoglioDatiFatture;
		private string _sNomeFoglioDatiClienti;
		private object valueFromMouseDown;
		private Rectangle dragBoxFromMouseDown;
		private Font _fontIntestazione;
		private DataGridView _TmpGridSelezionata;
		private ComboBox cmbTipoFattura;
		private TabPage _TabPageDatiCliente;
		private TabPage _TabPageDatiFornitore;
		private TabPage _TabPageAssociazioneCliente;
		private TabPage _TabPageAssociazioneFornitore;
		#endregion

		/// <summary>
		/// Opens the rule dialog for the clicked rule button and passes it the columns to choose
		/// from, the field caption, the button's Tag and the shared rule table. After the dialog
		/// closes, the button states are refreshed from that table. Any exception is logged and
		/// swallowed, so a failure leaves the dialog unopened.
		/// </summary>
		private void btnRegola_Click(Object sender, EventArgs e)
		{
			try
			{
				Control contenitore = ((Button)sender).Parent;
				String sNome = ((Button)sender).Name;
				_Registratore.Write("btnRegola_Click ENTRO controllo " + sNome + " contenitore " + contenitore);

				FrmRegola frmGestisciRegola = new FrmRegola();
				// The customer and supplier panels take their column names from the sheet chosen
				// on the panel, named in its Tag after the '|'. Every other panel uses the first table.
				if (contenitore.Name.ToLower().Equals("dati clienti") || contenitore.Name.ToLower().Equals("dati fornitori"))
				{
					_Registratore.Write("\t assegno tabella CLIENTI al _dtNomeColonne");
					frmGestisciRegola._dtNomeColonne = dataSetExcel.Tables[contenitore.Tag.ToString().Split('|')[1]];
				}
				else
				{
					// For balance sheets the dialog gets a one-row table of spreadsheet column
					// letters, with one column for each column of the first table.
					if (_bBilancio)
					{
						_Registratore.Write("\t assegno le lettere delle colonne del foglio excel al _dtNomeColonne");
						DataTable dtTabellaLettere = new DataTable();
						Int32 i = 0;
						foreach (DataColumn column in dataSetExcel.Tables[0].Columns)
						{
							dtTabellaLettere.Columns.Add("Col" + i++);
						}
						DataRow newRow = dtTabellaLettere.NewRow();
						dtTabellaLettere.Rows.Add(newRow);
						for (Int32 j = 0; j < i; j++)
						{
							// Index 2 gives "C". Index 26 gives 'A' and 'A', so "AA". Index 27
							// gives "AB". Index 55 gives 65+2-1 = 'B' and 65+3 = 'D', so "BD".
							if (j < 26)
								newRow[j] = Convert.ToChar(65 + j).ToString();
							else
								newRow[j] = Convert.ToChar(65 + j / 26 - 1).ToString() + Convert.ToChar(65 + j % 26).ToString();
						}
						frmGestisciRegola._dtNomeColonne = dtTabellaLettere;
					}
					else
					{
						_Registratore.Write("\t assegno tabella FATTURE al _dtNomeColonne");
						frmGestisciRegola._dtNomeColonne = dataSetExcel.Tables[0];
					}
				}

				// The label whose name ends with the button's suffix supplies the dialog caption.
				// The suffix is the last three characters when they parse as a number (row-10
				// names ending "103") and otherwise the last two ("13" from a name ending "o13").
				foreach (System.Windows.Forms.Control obj in contenitore.Controls)
				{
					if (obj as Label != null)
					{
						String sCampo = ((Label)obj).Name.ToLower();
						Int32 iNumeroBottone;
						Boolean bControllo = Int32.TryParse(sNome.Substring(sNome.Length - 3), out iNumeroBottone);
						String sSuffisso;
						if (bControllo)
							sSuffisso = sNome.Substring(sNome.Length - 3, 3);
						else
							sSuffisso = sNome.Substring(sNome.Length - 2, 2);

						if (sCampo.EndsWith(sSuffisso))
						{
							frmGestisciRegola._CaptionGroupBoxRegola = ((Label)obj).Text;
							break;
						}
					}
				}

				foreach (System.Windows.Forms.Control obj in contenitore.Controls)
				{
					if (obj as Button != null)
					{
						String sCampo = ((Button)obj).Name.ToLower();
						if (sCampo.ToLower().Equals(sNome))
						{
							String sTag = ((Button)obj).Tag.ToString();
							break;
						}
					}
				}
				_Registratore.Write("\t determinata _CaptionGroupBoxRegola " + frmGestisciRegola._CaptionGroupBoxRegola);
				// The Tag has the form "key|state". A second part equal to "presente" in any case
				// means a rule exists and is edited; anything else creates a new rule. A Tag
				// without '|' throws at sChiavi[1] and lands in the catch.
				String sTagCampoRegola = ((Button)sender).Tag.ToString();
				String[] sChiavi = sTagCampoRegola.Split(new[] { '|' });
				if (sChiavi[1].ToLower().CompareTo("presente") == 0)
				{
					frmGestisciRegola._TipoOperazione = (Int32)FrmRegola.TipoOperazione.Modifica;
					_Registratore.Write("\t andro' in MODIFICA regola");
				}
				else
				{
					frmGestisciRegola._TipoOperazione = (Int32)FrmRegola.TipoOperazione.Nuova;
					_Registratore.Write("\t andro' in NUOVA regola");
				}

				frmGestisciRegola._TagIdentificativoRegola = ((Button)sender).Tag.ToString();
				// Created on first use with the column layout that the dialog and the clear
				// handler rely on.
				if (_dtRegoleCampi == null)
				{
					_dtRegoleCampi = new DataTable();
					_dtRegoleCampi.Columns.Add("Nome Campo");
					_dtRegoleCampi.Columns.Add("Tag");
					_dtRegoleCampi.Columns.Add("Colonna Regola");
					_dtRegoleCampi.Columns.Add("Indice Colonna Regola");
					_dtRegoleCampi.Columns.Add("Condizione1");
					_dtRegoleCampi.Columns.Add("Valore1");
					_dtRegoleCampi.Columns.Add("Operatore Logico");
					_dtRegoleCampi.Columns.Add("Condizione2");
					_dtRegoleCampi.Columns.Add("Valore2");
				}

				frmGestisciRegola._dtRegoleCampi = _dtRegoleCampi;
				frmGestisciRegola.SetLog(_Registratore);
				_Registratore.Write("\t visualizzo frmGestisciRegola");
				// ShowDialog blocks until the dialog closes, so the refresh below sees whatever
				// the dialog left in the shared table.
				frmGestisciRegola.ShowDialog();

				if (_dtRegoleCampi != null)
					AggiornaStatoBottoniRegole();
				_Registratore.Write("btnRegola_Click ESCO");
			}//try
			catch (Exception ex)
			{
				_Registratore.Write(string.Format("btnRegola_Click " + ex.ToString()));
			}
		}//btnRegola_Click

		/// <summary>
		/// Handles the delete buttons of structure fields and the save and exit buttons of some
		/// panels. A delete button "btnX" is paired with the text box "txtX" in the same container.
		/// Clicking it clears the text, restores the white background of the mapped grid column,
		/// removes the field's rule and hides both the rule button and the delete button.
		/// </summary>
		private void btnCampoStruttura_Click(Object sender, EventArgs e)
		{
			try
			{
				Control contenitore = ((Button)sender).Parent;
				String sNome = ((Button)sender).Name;
				//prendo i bottoni genericamente, da aggirungi o elimina
				String sBtnCampoStruttura = ((Button)sender).Name;
				String sNomeTxtCampoStruttura = sBtnCampoStruttura;
				// Only the first three characters are swapped, so "btnidfattura02" becomes
				// "txtidfattura02".
				sNomeTxtCampoStruttura = "txt" + sNomeTxtCampoStruttura.Substring(3);

				if (contenitore.Controls.ContainsKey(sNomeTxtCampoStruttura))
				{
					TextBox campoStruttura = (TextBox)contenitore.Controls[sNomeTxtCampoStruttura];
					// The Parametri tab skips the colour reset. Elsewhere only the first grid
					// column that matches the text is set back to white.
					if (contenitore.Name.ToLower().Equals("parametri").Equals(false))
					{
						for (Int32 iNumCol = 0; iNumCol < dataGridViewExcel.Rows[0].Cells.Count; iNumCol++)
						{
							if (_sContenutoFile.ToLower().Equals(FATTURE))
							{
								if (dataGridViewExcel.Rows[0].Cells[iNumCol].Value.ToString().CompareTo(campoStruttura.Text.ToString()) == 0)
								{
									dataGridViewExcel.Columns[iNumCol].DefaultCellStyle.BackColor = Color.White;
									break;
								}
							}
							else
							{
								if (dataGridViewExcel.Columns[iNumCol].Name.ToString().CompareTo(campoStruttura.Text.ToString()) == 0)
								{
									dataGridViewExcel.Columns[iNumCol].DefaultCellStyle.BackColor = Color.White;
									break;
								}
							}
						}
					}
					campoStruttura.Text = "";
					//elimina regola campo struttura
					sBtnCampoStruttura = ((Button)sender).Name;
					Int32 iUltimiDueTreCaratteri;
					// Uses the same suffix rule as btnRegola_Click to name the paired rule button,
					// e.g. "btnidfattura02" gives "btnregola02".
					Boolean bData = Int32.TryParse(sBtnCampoStruttura.Substring(sBtnCampoStruttura.Length - 3), out iUltimiDueTreCaratteri);
					if (bData)
						sBtnCampoStruttura = "btnregola" + sBtnCampoStruttura.Substring(sBtnCampoStruttura.Length - 3);
					else
						sBtnCampoStruttura = "btnregola" + sBtnCampoStruttura.Substring(sBtnCampoStruttura.Length - 2);

					if (contenitore.Controls.ContainsKey(sBtnCampoStruttura))
					{
						#region Aggiorno tag campo regola
						Button campoRegola = (Button)contenitore.Controls[sBtnCampoStruttura];
						String sTag = campoRegola.Tag.ToString();
						String[] sChiavi = sTag.Split(new[] { '|' });
						#endregion

						if (_dtRegoleCampi != null)
						{
							foreach (DataRow dtRow in _dtRegoleCampi.Rows)
							{
								// Only the first rule whose Tag column equals the key before '|'
								// is removed. The loop breaks right after Remove, so it never
								// continues over the changed row collection.
								if (dtRow.ItemArray[1].ToString().CompareTo(sChiavi[0]) == 0)
								{
									_Registratore.Write("\t rimuovo la regola " + dtRow.ItemArray[1].ToString());
									_dtRegoleCampi.Rows.Remove(dtRow);
									break;
								}
							}
							AggiornaStatoBottoniRegole();
						}
						campoRegola.Visible = false;
					}
					((Button)sender).Visible = false;
					dataGridViewExcel.Focus();
					_bModificato = true;
				}//controllo bottoni campi struttura
				else if (sNome.Equals("btnsalvaeconto"))
					toolStripBtnSalva_Click(sender, e);
				else if (sNome.Equals("btnsalvaraggiva"))
					toolStripBtnSalva_Click(sender, e);
				else if (sNome.Equals("btnsalvabilancio"))
					toolStripBtnSalva_Click(sender, e);
				else if ((sNome.Equals("btnescieconto")) || (sNome.Equals("btnesciraggiva")) || (sNome.Equals("btnescibilancio")))
					toolStripBtnEsci_Click(sender, e);
			}//try
			catch (Exception ex)
			{
				_Registratore.Write(string.Format("btnCampoStruttura_Click " + ex.ToString()));
			}
		}//btnCampoStruttura_Click

		/// <summary>
		/// Reacts to the option checkboxes by their Tag, compared case-insensitively. "presenza
		/// intestazione" shows the header row count controls, and "fattura su piu righe" shows the
		/// four invoice-identification fields. A checkbox without a Tag only returns focus to the
		/// grid.
		/// </summary>
		private void checkBox1_CheckedChanged(Object sender, EventArgs e)
		{
			try
			{
				Control contenitore = ((CheckBox)sender).Parent;
				String sNome = ((CheckBox)sender).Name;
				if (((CheckBox)sender).Tag != null)
				{
					String sTag = ((CheckBox)sender).Tag.ToString();
					if (sTag.ToLower().CompareTo("presenza intestazione") == 0)
					{
						if (((CheckBox)sender).Checked)
						{
							sNome = "lblNumeroRigheIntestazione";
							Label lblNumeroRigheIntestazione = (Label)contenitore.Controls[sNome];
							lblNumeroRigheIntestazione.Visible = true;
							sNome = "txtNumeroRigheIntestazione";
							TextBox txtNumeroRigheIntestazione = (TextBox)contenitore.Controls[sNome];
							txtNumeroRigheIntestazione.Visible = true;
							// A version 2.0 rules sheet keeps its loaded value; otherwise the
							// count defaults to one header row.
							if (_bFoglioRulesVer2_0.Equals(false))
								txtNumeroRigheIntestazione.Text = "1";
						}
						else
						{
							sNome = "lblNumeroRigheIntestazione";
							Label lblNumeroRigheIntestazione = (Label)contenitore.Controls[sNome];
							lblNumeroRigheIntestazione.Visible = false;
							sNome = "txtNumeroRigheIntestazione";
							TextBox txtNumeroRigheIntestazione = (TextBox)contenitore.Controls[sNome];
							txtNumeroRigheIntestazione.Visible = false;
							txtNumeroRigheIntestazione.Text = "";
						}
					}//controllo su PRESENZA INTESTAZIONE
					else if (sTag.ToLower().CompareTo("fattura su piu righe") == 0)
					{
						if (((CheckBox)sender).Checked)
						{
							sNome = "lblColonneCheIdentificanoFatture";
							Label lblColonneCheIdentificanoFatture = (Label)contenitore.Controls[sNome];
							lblColonneCheIdentificanoFatture.Visible = true;
							for (Int32 i = 0; i < 4; i++)
							{
								sNome = "txtcampoidentificazionefattura" + i;
								TextBox txtCampoIdentificazioneFattura = (TextBox)contenitore.Controls[sNome];
								txtCampoIdentificazioneFattura.Visible = true;
							}
							TabPage tpCorpo = tabCtrlStruttura.TabPages["Corpo"];
							foreach (System.Windows.Forms.Control obj in tpCorpo.Controls)
							{
								// Only the "btnaggiungi" name prefix is compared. While invoices span several rows,
								// every add-row button on the Corpo tab is hidden.
								if ((obj as Button != null) && (((Button)obj).Name.Substring(0, 11).ToLower().CompareTo("btnaggiungi") == 0))
									((Button)obj).Visible = false;
							}

							// Static, so the multi-row choice stays visible after this handler
							// returns and is read as FrmMain._bFattureSuPiuRighe.
							_bFattureSuPiuRighe = true;
						}
						else
						{
							sNome = "lblColonneCheIdentificanoFatture";
							Label lblColonneCheIdentificanoFatture = (Label)contenitore.Controls[sNome];
							lblColonneCheIdentificanoFatture.Visible = false;

							// Unchecking also clears the four fields and hides their delete
							// buttons, so no identification column stays mapped, and the add-row
							// buttons come back.
							for (Int32 i = 0; i < 4; i++)
							{
								sNome = "txtcampoidentificazionefattura" + i;
								TextBox txtCampoIdentificazioneFattura = (TextBox)contenitore.Controls[sNome];
								txtCampoIdentificazioneFattura.Text = "";
								txtCampoIdentificazioneFattura.Visible = false;

								sNome = "btncampoidentificazionefattura" + i;
								Button btnCampoIdentificazioneFattura = (Button)contenitore.Controls[sNome];
								btnCampoIdentificazioneFattura.Visible = false;
							}
							TabPage tpCorpo = tabCtrlStruttura.TabPages["Corpo"];
							foreach (System.Windows.Forms.Control obj in tpCorpo.Controls)
							{
								if ((obj as Button != null) && (((Button)obj).Name.Substring(0, 11).ToLower().CompareTo("btnaggiungi") == 0))
									((Button)obj).Visible = true;
							}

							_bFattureSuPiuRighe = false;
						}
					}//controllo su  FATTURE SU PIU RIGHE
				}
				dataGridViewExcel.Focus();
			}//try
			catch (Exception ex)
			{
				_Registratore.Write(string.Format("checkBox1_CheckedChanged " + ex.ToString()));
			}
		}//checkBox1_CheckedChanged

		/// <summary>
		/// Adds a row of structure fields to a tab by cloning every row-1 text box and every
		/// non-rule button. The clicked button's Tag holds the current row number N. Clones get N+1
		/// in their names and sit at Y = 40 + N*30, so N=1 gives Y 70. A new add button carrying
		/// N+1 is placed below and the clicked one is disabled, so rows are added one at a time.
		/// </summary>
		private void btnAggiugiRiga_Click(Object sender, EventArgs e)
		{
			try
			{
				String strRigaCampiStruttura = ((Button)sender).Tag.ToString();
				Int32 iRigaCampiStruttura = System.Convert.ToInt32(strRigaCampiStruttura);

				_Registratore.Write("---------------------------------------------------------------------------------");
				_Registratore.Write("btnAggiugiRiga_Click Entro nuova riga " + iRigaCampiStruttura.ToString());

				TabPage tabPage = (TabPage)((Button)sender).Parent;
				_Registratore.Write("\t aggiungo riga nel tab " + tabPage.Name.ToString());
				tabPage.SuspendLayout();

				//devo prendere la riga del controllo campo + k
				foreach (System.Windows.Forms.Control obj in tabPage.Controls)
				{
					if ((obj as TextBox != null))
					{
						// A control counts as row 1 when the character before the last is "1". The
						// clone replaces it with N+1 and keeps the last character: with N=1 a name
						// ending "13" ends "23", and with N=9 it ends "103".
						String sCifraRiga = obj.Name.Substring(obj.Name.Length - 2, 1);
						if (sCifraRiga.CompareTo("1") == 0)
						{
							String sNome = obj.Name.Substring(0, obj.Name.Length - 2);
							sNome = sNome + (iRigaCampiStruttura + 1).ToString();
							sNome = sNome + obj.Name.Substring(obj.Name.Length - 1, 1);
							TextBox txtNewRow = new TextBox();
							txtNewRow.Name = sNome;
							txtNewRow.BorderStyle = ((TextBox)obj).BorderStyle;
							txtNewRow.Size = ((TextBox)obj).Size;
							txtNewRow.Location = new Point(((TextBox)obj).Location.X, 40 + iRigaCampiStruttura * 30);
							txtNewRow.AllowDrop = ((TextBox)obj).AllowDrop;
							txtNewRow.ReadOnly = ((TextBox)obj).ReadOnly;
							txtNewRow.BackColor = ((TextBox)obj).BackColor;
							txtNewRow.Tag = ((TextBox)obj).Tag;

							// The clone gets the same drag-and-drop handlers as row 1, so grid
							// columns can be dropped on it.
							txtNewRow.DragEnter += new DragEventHandler(txtcampostruttura_DragEnter);
							txtNewRow.DragOver += new DragEventHandler(txtcampostruttura_DragOver);
							txtNewRow.DragDrop += new DragEventHandler(txtcampostruttura_DragDrop);

							_Registratore.Write("\t aggiungo il controllo " + txtNewRow.Name.ToString());
							tabPage.Controls.Add(txtNewRow);
						}
					}//TextBox

					// Rule buttons are not cloned, so a new row gets only a hidden delete button
					// wired to btnCampoStruttura_Click.
					if ((obj as Button != null) && (obj.Name.Contains("btnregola").Equals(false)))
					{
						String sCifraRiga = obj.Name.Substring(obj.Name.Length - 2, 1);
						if (sCifraRiga.CompareTo("1") == 0)
						{
							Button btnNewRow = new Button();
							String sNome = obj.Name.Substring(0, obj.Name.Length - 2);
							sNome = sNome + (iRigaCampiStruttura + 1).ToString();
							sNome = sNome + obj.Name.Substring(obj.Name.Length - 1, 1);
							btnNewRow.Name = sNome;
							btnNewRow.FlatAppearance.BorderSize = ((Button)obj).FlatAppearance.BorderSize;
							btnNewRow.FlatStyle = ((Button)obj).FlatStyle;
							btnNewRow.ImageList = imgList;
							btnNewRow.Location = new Point(((Button)obj).Location.X, 40 + iRigaCampiStruttura * 30);
							btnNewRow.Size = ((Button)obj).Size;
							btnNewRow.UseVisualStyleBackColor = ((Button)obj).UseVisualStyleBackColor;
							btnNewRow.BackColor = ((Button)obj).BackColor;
							btnNewRow.Visible = false;

							ToolTip toolTip = new ToolTip();
							toolTip.BackColor = SystemColors.Info;
							toolTip.AutomaticDelay = 10;
							toolTip.AutoPopDelay = 10000;
							toolTip.UseFading = true;
							toolTip.UseAnimation = true;
							toolTip.SetToolTip(btnNewRow, "Elimina");

							btnNewRow.Click += new EventHandler(btnCampoStruttura_Click);

							tabPage.Controls.Add(btnNewRow);
							_Registratore.Write("\t aggiungo il controllo " + btnNewRow.Name.ToString());
						}
					}
				}

				#region Elimina
				// From N=9 on, no further add button is created, so the chain stops at row 10. The
				// new button takes the clicked one's name with its last character replaced by N
				// and sits at Y = 37 + N*31.
				if (iRigaCampiStruttura < 9)
				{
					Button btnNewRow = null;

					btnNewRow = new Button();
					btnNewRow.Name = ((Button)sender).Name.Substring(0, ((Button)sender).Name.Length - 1) + iRigaCampiStruttura;
					btnNewRow.Text = ((Button)sender).Text;
					btnNewRow.FlatStyle = ((Button)sender).FlatStyle;
					btnNewRow.Location = new Point(((Button)sender).Location.X, 37 + iRigaCampiStruttura * 31);
					btnNewRow.Size = ((Button)sender).Size;
					btnNewRow.UseVisualStyleBackColor = ((Button)sender).UseVisualStyleBackColor;
					btnNewRow.BackColor = ((Button)sender).BackColor;
					btnNewRow.Visible = true;
					btnNewRow.Tag = (iRigaCampiStruttura + 1).ToString();
					btnNewRow.Click += new EventHandler(btnAggiugiRiga_Click);

					_Registratore.Write("\t aggiungo il controllo " + btnNewRow.Name.ToString());
					tabPage.Controls.Add(btnNewRow);

					Application.DoEvents();

				}
				((Button)sender).Enabled = false;
				// Layout was suspended while controls were added; resuming and refreshing lays
				// them out and redraws the tab.
				tabPage.ResumeLayout();
				tabPage.Refresh();
				Application.DoEvents();
				_Registratore.Write("btnAggiugiRiga_Click Esco" + iRigaCampiStruttura.ToString());
				_Registratore.Write("---------------------------------------------------------------------------------");
				
				#endregion
			}
			catch (Exception ex)
			{
				_Registratore.Write(string.Format("btnAggiugiRiga_Click " + ex.ToString()));
			}
		}//btnAggiugiRiga_Click

		/// <summary>
		/// Builds the Parametri tab (Tag "00") with four invoice-ID columns, each made of a caption
		/// label, a read-only text box filled by drag and drop, and a hidden delete button. Column
		/// i sits at X = 6 + i*155, so the fourth starts at 471. The names run from
		/// "txtidfattura00"/"btnidfattura00" to "...03", which is the txt/btn pairing
		/// btnCampoStruttura_Click expects.
		/// </summary>
		private void CompletaTabStruttura()
		{
			try
			{
				_Registratore.Write("---------------------------------------------------------------------------------");
				_Registratore.Write("CompletaTabStruttura entro ");

				#region aggiungo tab Parametri
				TabPage tpPigma = new TabPage("Parametri");
				tpPigma.Name = "Parametri";
				tpPigma.Tag = "00";
				tpPigma.Location = new Point(4, 22);
				tpPigma.Padding = new Padding(3);
				tpPigma.Size = new Size(937, 206);
				tpPigma.BorderStyle = BorderStyle.FixedSingle;
				tpPigma.BackColor = SystemColors.Control;
				tpPigma.Paint += new PaintEventHandler(tabPage_Paint);

				tabCtrlStruttura.TabPages.Add(tpPigma);
				_Registratore.Write("\t aggiungo il tab " + tpPigma.Name.ToString());
				#endregion

				for (Int32 i = 0; i < 4; i++)
				{
					#region controlli campo ID fattura
					ToolTip toolTip = new ToolTip();
					toolTip.BackColor = SystemColors.Info;
					toolTip.AutomaticDelay = 10;
					toolTip.AutoPopDelay = 10000;
					toolTip.UseFading = true;
					toolTip.UseAnimation = true;
					Label campoIDFattura = new Label();
					campoIDFattura.Name = "lblidfattura" + i;
					campoIDFattura.TextAlign = ContentAlignment.BottomLeft;
					campoIDFattura.Text = (i + 1).ToString() + " campo id fattura";
					campoIDFattura.Size = new System.Drawing.Size(145, 16);
					campoIDFattura.Location = new Point(6 + (i * 155), 14);
					TextBox nuovoCampoIDFattura = new TextBox();
					nuovoCampoIDFattura.Name = "txtidfattura0" + i;
					nuovoCampoIDFattura.BorderStyle = BorderStyle.Fixed3D;
					nuovoCampoIDFattura.Size = new System.Drawing.Size(115, 20);
					nuovoCampoIDFattura.Location = new Point(6 + (i * 155), 40);
					nuovoCampoIDFattura.AllowDrop = true;
					// Read-only with AllowDrop, so typing cannot change the value and it comes
					// from the drop handlers.
					nuovoCampoIDFattura.ReadOnly = true;
					nuovoCampoIDFattura.BackColor = SystemColors.Window;
					nuovoCampoIDFattura.DragEnter += new DragEventHandler(txtcampostruttura_DragEnter);
					nuovoCampoIDFattura.DragOver += new DragEventHandler(txtcampostruttura_DragOver);
					nuovoCampoIDFattura.DragDrop += new DragEventHandler(txtcampostruttura_DragDrop);
					nuovoCampoIDFattura.KeyDown += new KeyEventHandler(txtCampoStruttura_KeyDown);
					Button eliminaCampoIDFattura = new Button();
					eliminaCampoIDFattura.Name = "btnidfattura0" + i;
					eliminaCampoIDFattura.FlatAppearance.BorderSize = 0;
					eliminaCampoIDFattura.FlatStyle = FlatStyle.Flat;
					eliminaCampoIDFattura.ImageList = imgList;
					eliminaCampoIDFattura.Location = new Point(125 + (i * 155), 40);
					eliminaCampoIDFattura.Size = new System.Drawing.Size(17, 20);
					toolTip.SetToolTip(eliminaCampoIDFattura, "Elimina");
					eliminaCampoIDFattura.UseVisualStyleBackColor = true;
					eliminaCampoIDFattura.BackColor = SystemColors.Control;
					eliminaCampoIDFattura.Visible = false;
					eliminaCampoIDFattura.Click += new EventHandler(btnCampoStruttura_Click);

					tpPigma.SuspendLayout();
					_Registratore.Write("aggiungo nel tab " + tpPigma.Name.ToString() + " i seguenti controlli :");
					tpPigma.Controls.Add(campoIDFattura);
					_Registratore.Write("\t aggiungo la label " + campoIDFattura.Name.ToString());
					tpPigma.Controls.Add(nuovoCampoIDFattura);
					_Registratore.Write("\t aggiungo il textbox " + nuovoCampoIDFattura.Name.ToString());
					tpPigma.Controls.Add(eliminaCampoIDFattura);
					_Registratore.Write("\t aggiungo il bottone " + eliminaCampoIDFattura.Name.ToString());
					#endregion
					tpPigma.ResumeLayout();
				}
				_Registratore.Write("CompletaTabStruttura esco");
				_Registratore.Write("---------------------------------------------------------------------------------");

			}
			catch (Exception ex)
			{
				_Registratore.Write(string.Format("CompletaTabStruttura " + ex.ToString()));
			}
		}

		/// <summary>
		/// Saves a bank-statement mapping. The tabs and grid are turned into a field table, and
		/// rows with NumeroColonna &gt;= 0 count as mapped; if none are, the user is told which
		/// dates are required. The required-field check returns a code: 3 saves and records
		/// "salvato", 1 saves and records "salvatoincompleto", and any other code returns false
		/// here without writing anything.
		/// </summary>
		private Boolean SalvaEstrattoConto()
		{
			try
			{
				DataTable dtDati = Function.PreparaDatiDaSalvareEstrattoConto(tabCtrlStruttura, dataGridViewExcel, dataSetExcel);

				if (dtDati != null)
				{
					string sFiltro = "NumeroColonna >= 0";
					DataRow[] dr = dtDati.Select(sFiltro);

					if (dr.Length > 0)
					{
						Int32 iOkControlliCampiObbligatori = Function.ControlloCampiObbligatoriEstrattiConto(dtDati);
						if ((iOkControlliCampiObbligatori == 3) || (iOkControlliCampiObbligatori == 1))
						{
							// The rules sheet is written first, and if that fails the outcome file
							// is left untouched.
							if (Function.ScriviFoglioRegoleEstrattiConti(_sPathFileExcel, dtDati, _wb) == false)
							{
								MessageBox.Show("Errore nel salvataggio.", "Mapper", MessageBoxButtons.OK, MessageBoxIcon.Error);
								return false;
							}


							// The outcome file is overwritten, not appended to, on every save.
							StreamWriter sw;
							sw = new StreamWriter(_sPathFileEsito, false);
							if (iOkControlliCampiObbligatori == 3)
								sw.WriteLine("salvato");
							else
								sw.WriteLine("salvatoincompleto");
							sw.Flush();
							sw.Close();
							// The template sheet is written after the outcome file, and its result
							// is not checked.
							Function.ScriviFoglioTemplateRegoleEstrattiConti(_sPathFileExcel, dtDati);

							MessageBox.Show("Salvataggio terminato.", "Mapper", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
							_bModificato = false;
							return true;
						}
					}
					else
					{
						String sMessaggio = "Campi obbligatori non mappati!\nOccorre mappare la Data operazione oppure la Data valuta.\n";

						MessageBox.Show(sMessaggio, "ATTENZIONE!", MessageBoxButtons.OK, MessageBoxIcon.Stop);
						return false;
					}
				}
				return false;
			}//try
			catch (Exception ex)
			{
				_Registratore.Write(string.Format("SalvaEstrattoConto " + ex.ToString()));
				MessageBox.Show("Errore nel salvataggio.", "Mapper", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}
		}

		/// <summary>
		/// Follows the same flow as SalvaEstrattoConto for a balance sheet, except that the shared
		/// rule table is also passed to the sheet writer and no template sheet is written. When
		/// nothing is mapped, the message names the final balance amount and the external account
		/// code.
		/// </summary>
		private Boolean SalvaBilancio()
		{
			try
			{
				DataTable dtDati = Bilancio.PreparaDatiDaSalvareBilancio(tabCtrlStruttura, dataGridViewExcel, dataSetExcel);

				if (dtDati != null)
				{
					string sFiltro = "NumeroColonna >= 0";
					DataRow[] dr = dtDati.Select(sFiltro);

					if (dr.Length > 0)
					{
						Int32 iOkControlloCampiObbligatori = Bilancio.ControlloCampiObbligatoriBilancio(dtDati);

						if ((iOkControlloCampiObbligatori == 3) || (iOkControlloCampiObbligatori == 1))
						{
							if (Bilancio.ScriviFoglioRegoleBilancio(_sPathFileExcel, dtDati, _dtRegoleCampi, _wb) == false)
							{
								MessageBox.Show("Errore nel salvataggio.", "Mapper", MessageBoxButtons.OK, MessageBoxIcon.Error);
								return false;
							}


							StreamWriter sw;
							sw = new StreamWriter(_sPathFileEsito, false);
							if (iOkControlloCampiObbligatori == 3)
								sw.WriteLine("salvato");
							else
								sw.WriteLine("salvatoincompleto");
							sw.Flush();
							sw.Close();

							MessageBox.Show("Salvataggio terminato.", "Mapper", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
							_bModificato = false;
							return true;
						}
					}
					else
					{
						String sMessaggio = "Campi obbligatori non mappati!\nOccorre mappare la l'importo saldo finale e il codice conto esterno.\n";

						MessageBox.Show(sMessaggio, "ATTENZIONE!", MessageBoxButtons.OK, MessageBoxIcon.Stop);
						return false;
					}
				}
				return false;
			}//try
			catch (Exception ex)
			{
				_Registratore.Write(string.Format("SalvaBilancio " + ex.ToString()));
				MessageBox.Show("Errore nel salvataggio.", "Mapper", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}
		}

		/// <summary>
		/// Saves a 770 form mapping. A table whose name contains "QUADRO" in any case is written as
		/// a sheet of the same name when its column "j" holds a value that is neither empty nor
		/// "mappatura", or when the workbook already has that sheet. The parameter sheet is then
		/// written, the whole workbook goes to sFileName plus ".new", and the outcome file always
		/// gets "salvato".
		/// </summary>
		private Boolean SalvaModello770(string sFileName)
		{
			try
			{
				foreach (DataTable dt in dataSetExcel.Tables)
				{
					Boolean bEsistonoDatiConfigurati = false;
					if (dt.TableName.ToUpper().Contains("QUADRO"))
					{
						//Recupero il nome della colonna J della griglia
						DataColumn dtColonna = dt.Columns["j"];
						//Controllo se nella tabella esiste almeno un campo diverso da vuoto ("")
						foreach (DataRow row in dt.Rows)
						{
							// "mappatura" in any case does not count as configured, so a table
							// holding only that word and blanks is treated as unmapped.
							if (row[dtColonna].ToString().Equals("") == false && (row[dtColonna].ToString().ToLower().Equals("mappatura") == false))
							{
								bEsistonoDatiConfigurati = true;
								break;
							}
						}
						// A quadro already in the workbook is written again even with no mapping left,
						// so deleting its last mapping is saved too.
						if (bEsistonoDatiConfigurati || _wb.GetSheet(dt.TableName) != null)
						{
							_Registratore.Write("SalvaModello770 Trovato " + dt.TableName + " configurato.\tNome file " + _sPathFileExcel);
							#region Elimina ed inserisce l'ultima versione del foglio (tabella) configurato
							ISheet wsQuadro = _wb.GetSheet(dt.TableName);
							if (wsQuadro != null)
							{
								_Registratore.Write("SalvaModello770 Rimuovo lo sheet " + wsQuadro.SheetName);
								// Removing and recreating the sheet, rather than editing it, drops
								// rows and cells left over from the previous save.
								_wb.RemoveSheetAt(_wb.GetSheetIndex(wsQuadro));
								System.Threading.Thread.Sleep(300);
							}
							_Registratore.Write("SalvaModello770 Creo lo sheet " + dt.TableName);
							_wb.CreateSheet(dt.TableName);
							wsQuadro = _wb.GetSheet(dt.TableName);

							// Rows and cells are copied in table order starting at A1, so the
							// sheet mirrors the table exactly, header rows included.
							Int32 iRowIndex = 0;
							foreach (DataRow row in dt.Rows)
							{
								Int32 iColIndex = 0;
								IRow excelRow = wsQuadro.CreateRow(iRowIndex);
								foreach (object item in row.ItemArray)
								{
									// Every value, numbers included, is stored as a string cell
									// through ToString; DBNull becomes an empty string.
									ICell cell = excelRow.CreateCell(iColIndex++, CellType.String);
									cell.SetCellValue(item.ToString());
								}
								iRowIndex++;
							}
							#endregion
						}
					}
				}

				// Modifica del foglio di configurazione
				Modello770.ScriviFoglioParametriModello770(Modello770.PreparaDatiDaSalvareModello770(tabCtrlStruttura), _wb);

				// The workbook is written to a separate file with the ".new" suffix that
				// RinominaMappatura770 copies over the path passed in.
				sFileName += ".new";

					_Registratore.Write("SalvaModello770 Scrivo il workbook sul file " + sFileName);
					// FileMode.Create replaces any existing ".new" file.
					using (var fs = new FileStream(sFileName, FileMode.Create, FileAccess.ReadWrite))
					{
						_wb.Write(fs);
						fs.Close();
					}

				StreamWriter sw;
				sw = new StreamWriter(_sPathFileEsito, false);
				// Unlike the other save routines, there is no incomplete state here: reaching this
				// point always records "salvato".
				sw.WriteLine("salvato");
				sw.Flush();
				sw.Close();

				MessageBox.Show("Salvataggio terminato.", "Mapper", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
				_bModificato = false;
				_Registratore.Write("Salvato impostazione mappa 770");
				return true;
			}//try
			catch (Exception ex)
			{
				_Registratore.Write(string.Format("SalvaModello770 " + ex.ToString()));
				MessageBox.Show("Errore nel salvataggio.", "Mapper", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}
		}
	}//public partial class FrmMain : Form

}//namespace Mapper
