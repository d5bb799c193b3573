/*
 * Start-up tests run the program's entry point with bad arguments, check where the log is written,
 * and open the main form on example files.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using VelveDex;
using Xunit;

namespace Mapper.Tests
{
    public class AvvioTest
    {
        /// <summary>
        /// Invokes the program's entry point by reflection, passing the whole array as its single
        /// argument, so exit codes can be asserted.
        /// </summary>
        static int Main(params string[] args)
        {
            return (int)typeof(FrmMain).Assembly.EntryPoint.Invoke(null, new object[] { args });
        }

        [Fact]
        public void ArgomentiMancantiOFileAssentiEsconoConMenoUno()
        {
            string sCartella = Aiuto.Cartella();
            using (Dialoghi dialoghi = new Dialoghi())
            {
                // Two arguments are too few: a usage message box appears and the exit code is -1.
                Assert.Equal(-1, Main("a.xlsx", "b.txt"));
                Assert.StartsWith("Formato Mapper.exe", dialoghi.Messaggi.Single());

                // A missing workbook also returns -1, but adds no second message.
                Assert.Equal(-1, Main(Path.Combine(sCartella, "manca.xlsx"), Aiuto.Esempio(sCartella, "struttura_fattura.txt"), "N"));
                Assert.Single(dialoghi.Messaggi);
            }
        }

        [Fact]
        public void IlLogScriveSottoWsiotemp()
        {
            Log registratore = new Log();
            registratore.Init("MapperTest.log");
            string sRiga = "riga di prova " + Guid.NewGuid();
            registratore.Write(sRiga);
            registratore.Close();
            // Expected path: temp folder, then WSIOTEMP, the user name and log.
            string sFile = Path.GetTempPath() + "WSIOTEMP" + @"\" + Environment.UserName + @"\log\MapperTest.log";
            Assert.Contains(sRiga, File.ReadAllText(sFile));
        }

        [Fact]
        public void IlCaricamentoMostraIlFoglioEITabDellaStruttura()
        {
            string sCartella = Aiuto.Cartella();
            FrmMain frm = Aiuto.Apri(Aiuto.Esempio(sCartella, "fatture.xlsx"), Aiuto.Esempio(sCartella, "struttura_fattura.txt"), "n", "fattura");

            Assert.NotNull(FrmMain._wb);
            DataTable dati = (DataTable)Aiuto.Griglia(frm).DataSource;
            Assert.Equal("Fatture", dati.TableName);
            Assert.Equal(4, Aiuto.Griglia(frm).Rows.Count);
            Assert.Equal("Partita IVA fornitore", dati.Rows[0][2]);
            string[] tabs = Aiuto.Campo<TabControl>(frm, "tabCtrlStruttura").TabPages.Cast<TabPage>().Select(t => t.Name).ToArray();
            Assert.Equal(new[] { "Parametri", "Dati Fornitori", "Testata", "Corpo" }, tabs);
            // After loading, a .txt named after the workbook exists beside it and holds only
            // whitespace.
            Assert.Equal("", File.ReadAllText(Path.Combine(sCartella, "fatture.txt")).Trim());
            frm.Dispose();
        }
    }
}
