/*
 * Loads ePUAP XML documents picked by the user and lists them in a read-only grid, one row per
 * file. Each file goes the same way: Otworz_pliki builds a Dokument, Wczytaj fills in its date,
 * title, sender and attachments, the document saves its attachments, and only then is it added to
 * the bound list. Each Dokument is given the form itself. The Logi buffer is shared text that the
 * Logi menu item shows whole.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;

namespace ePuapExtractor
{
    public class MainForm : Form
    {
        private StringBuilder logi = new StringBuilder();
        /// <summary>
        /// This is the grid's data source. Each Add shows a new row, and a grid row index is the
        /// same index into this list.
        /// </summary>
        private BindingList<Dokument> dokumenty = new BindingList<Dokument>();
        public DataGridView dataGridView1 = new DataGridView();
        public ToolStripStatusLabel toolStripStatusLabel1 = new ToolStripStatusLabel();

        public MainForm()
        {
            this.Text = "ePuapExtractor";
            this.Size = new Size(800, 400);

            ToolStripMenuItem aplikacja = new ToolStripMenuItem("Aplikacja");
            aplikacja.DropDownItems.Add("Otwórz...", null, (s, e) => Otworz());
            aplikacja.DropDownItems.Add("Logi", null, (s, e) => MessageBox.Show(this, this.Logi.ToString(), "Logi"));
            MenuStrip menuStrip1 = new MenuStrip();
            menuStrip1.Items.Add(aplikacja);

            StatusStrip statusStrip1 = new StatusStrip();
            statusStrip1.Items.Add(this.toolStripStatusLabel1);

            this.dataGridView1.Dock = DockStyle.Fill;
            this.dataGridView1.ReadOnly = true;
            this.dataGridView1.DataSource = this.dokumenty;
            this.dataGridView1.CellDoubleClick += (s, e) =>
            {
                // Header cells report RowIndex -1, so only a double-click on a data row opens that
                // document's attachments folder.
                if (e.RowIndex >= 0)
                {
                    this.dokumenty[e.RowIndex].otworz_katalog_zalacznikow();
                }
            };

            // Docked controls added later are laid out first. Adding the strips after the Fill
            // grid puts them at the top and bottom, and the grid fills what is left.
            this.Controls.Add(this.dataGridView1);
            this.Controls.Add(statusStrip1);
            this.Controls.Add(menuStrip1);
            this.MainMenuStrip = menuStrip1;
        }

        public StringBuilder Logi { get => logi; }

        private void Otworz()
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = "Dokumenty ePUAP (*.xml)|*.xml";
                dialog.Multiselect = true;
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    Otworz_pliki(dialog.FileNames);
                }
            }
        }

        /// <summary>
        /// Files are handled one at a time in the given order. An exception while loading or saving
        /// one stops the loop, so earlier files stay listed and later ones are never read.
        /// </summary>
        public void Otworz_pliki(IEnumerable<String> pliki)
        {
            foreach (String plik in pliki)
            {
                Dokument dokument = new Dokument(plik, this);
                Wczytaj(dokument);
                dokument.Zapisz_zalaczniki();
                this.dokumenty.Add(dokument);
            }
        }

        private static void Wczytaj(Dokument dokument)
        {
            XDocument xml = XDocument.Load(dokument.Nazwa_pliku_zrodlowego);

            // Only the Data element whose typDaty is "utworzony" counts, whatever its position
            // among the others. If there is none, the date stays null.
            dokument.Data_utworzenia = Elementy(xml, "Data").FirstOrDefault(e => (String)e.Attribute("typDaty") == "utworzony")?.Value;
            dokument.Tytul = Elementy(xml, "Tytul").FirstOrDefault()?.Value;
            // Only the first Nadawcy element is used. Institution, first-name and surname elements
            // beneath it are joined with spaces in document order, so a person gives first name
            // then surname. With no sender the result is an empty string, not null.
            dokument.Nazwa_nadawcy = String.Join(" ", Elementy(xml, "Nadawcy").Take(1).SelectMany(n => n.Descendants())
                .Where(e => e.Name.LocalName == "NazwaInstytucji" || e.Name.LocalName == "Imie" || e.Name.LocalName == "Nazwisko")
                .Select(e => e.Value));

            foreach (XElement z in Elementy(xml, "Zalacznik"))
            {
                // The name comes from the nazwaPliku attribute and the data from the first
                // DaneZalacznika child. Either is null when it is absent.
                dokument.Zalaczniki.Add(new Zalacznik { Nazwa_pliku = (String)z.Attribute("nazwaPliku"), Dane_base64 = z.Elements().FirstOrDefault(e => e.Name.LocalName == "DaneZalacznika")?.Value });
            }
            dokument.Liczba_zalacznikow = dokument.Zalaczniki.Count;
        }

        // Matches elements by their local name, whatever their namespace.
        private static IEnumerable<XElement> Elementy(XContainer rodzic, String nazwa)
        {
            return rodzic.Descendants().Where(e => e.Name.LocalName == nazwa);
        }
    }
}
