using System;
using System.IO;
using Xunit;

namespace ePuapExtractor.Tests
{
    public class DokumentTests
    {
        [Fact]
        public void Zapisz_zalaczniki_zapisuje_zdekodowany_zalacznik()
        {
            String katalog = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(katalog);
            Directory.SetCurrentDirectory(katalog);
            Dokument dokument = new Dokument("pismo.xml", new MainForm());
            dokument.Zalaczniki.Add(new Zalacznik { Nazwa_pliku = "skan.pdf", Dane_base64 = "SGVsbG8gUERG" });

            dokument.Zapisz_zalaczniki();

            Assert.Equal("Hello PDF", File.ReadAllText(Path.Combine(dokument.Katalog_zalacznikow, "skan.pdf")));
        }
    }
}
