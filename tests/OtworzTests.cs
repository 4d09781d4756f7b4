/*
 * xUnit tests run MainForm.Otworz_pliki on a generated ePUAP document. They check the fields read,
 * the attachment files written, and the log and status text. Each test builds its own fresh
 * temporary directory, so files from one test never meet another's.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ePuapExtractor.Tests
{
    public class OtworzTests
    {
        // Opens the document in a new temporary working directory, where its attachments folder is made.
        private static MainForm Otworz(String zalaczniki)
        {
            // The current directory is process-wide, so the relative names used below resolve
            // against whichever directory was set last.
            Directory.SetCurrentDirectory(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName);
            // Every element carries a namespace prefix, so lookups must match by local name. The
            // "wyslany" Data comes before the "utworzony" one, which shows that the date is picked
            // by the attribute, not by position.
            File.WriteAllText("pismo.xml", @"<wnio:Dokument xmlns:wnio='http://crd.gov.pl/wzor/2013/12/12/1410/' xmlns:meta='http://crd.gov.pl/xml/schematy/meta/2009/11/16/' xmlns:str='http://crd.gov.pl/xml/schematy/struktura/2009/11/16/' xmlns:oso='http://crd.gov.pl/xml/schematy/osoba/2009/11/16/'>
  <wnio:OpisDokumentu><meta:Data typDaty='wyslany'>2024-03-06</meta:Data><meta:Data typDaty='utworzony'>2024-03-05</meta:Data></wnio:OpisDokumentu>
  <wnio:DaneDokumentu>
    <wnio:Nadawcy><meta:Podmiot><oso:Osoba><oso:Imie>Jan</oso:Imie><oso:Nazwisko>Kowalski</oso:Nazwisko></oso:Osoba></meta:Podmiot></wnio:Nadawcy>
    <wnio:Tytul>Wniosek o zaświadczenie</wnio:Tytul>
  </wnio:DaneDokumentu>
  <str:Zalaczniki>" + zalaczniki + @"</str:Zalaczniki>
</wnio:Dokument>");
            MainForm forma = new MainForm();
            // The form is shown before loading, so the bound grid builds the rows the tests read
            // back.
            forma.Show();
            forma.Otworz_pliki(new[] { Path.GetFullPath("pismo.xml") });
            return forma;
        }

        [Fact]
        public void Otworz_czyta_dokument_zapisuje_zalaczniki_i_pokazuje_wiersz()
        {
            // One attachment holds inline base64 data and the other a link. The test expects the
            // first to be written out decoded. It expects the second to become an
            // internet-shortcut file whose URL line holds the link, with its name in the log.
            MainForm forma = Otworz(@"
    <str:Zalacznik nazwaPliku='skan.pdf'><str:DaneZalacznika>SGVsbG8gUERG</str:DaneZalacznika></str:Zalacznik>
    <str:Zalacznik nazwaPliku='duzy.zip'><str:DaneZalacznika>https://epuap.example/file-download/123</str:DaneZalacznika></str:Zalacznik>");

            // Assert.Single also proves that exactly one row was added for the one file.
            Dokument dokument = (Dokument)Assert.Single(forma.dataGridView1.Rows.Cast<DataGridViewRow>()).DataBoundItem;
            Assert.Equal("Jan Kowalski", dokument.Nazwa_nadawcy);
            Assert.Equal("Wniosek o zaświadczenie", dokument.Tytul);
            Assert.Equal("2024-03-05", dokument.Data_utworzenia);
            Assert.Equal(2, dokument.Liczba_zalacznikow);
            Assert.Equal("Hello PDF", File.ReadAllText(Path.Combine(dokument.Katalog_zalacznikow, "skan.pdf")));
            Assert.Contains("URL=https://epuap.example/file-download/123", File.ReadAllLines(Path.Combine(dokument.Katalog_zalacznikow, "pobierz - duzy.zip.url")));
            Assert.Contains("duzy.zip", forma.Logi.ToString());
        }

        [Fact]
        public void Nazwa_poza_katalogiem_nie_jest_zapisana_a_blad_trafia_do_logow()
        {
            // A name that steps into the parent directory must be refused, not written outside the
            // attachments folder.
            MainForm forma = Otworz("<str:Zalacznik nazwaPliku='../x.txt'><str:DaneZalacznika>eA==</str:DaneZalacznika></str:Zalacznik>");

            // Only the source file and the attachments folder stand in the working directory.
            Assert.Equal(2, Directory.GetFileSystemEntries(".").Length);
            Assert.Contains("Nieprawidłowa nazwa pliku", forma.Logi.ToString());
            // After such an error, the status label text is expected to start with "!!".
            Assert.StartsWith("!!", forma.toolStripStatusLabel1.Text);
        }
    }
}
