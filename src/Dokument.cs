/*
 * Holds one source document's metadata and attachments, and writes those attachments to disk.
 * Zapisz_zalaczniki creates a folder named from the current time and the source file name, then
 * handles each attachment: it writes a .url shortcut when the data contains "file-download", and
 * otherwise decodes the base64 data into a file. Every output path goes through
 * Sciezka_w_katalogu, which rejects names that resolve outside that folder. Failures are reported
 * through the form's log and status label. otworz_katalog_zalacznikow uses the folder that the
 * last save stored in Katalog_zalacznikow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.ComponentModel;

namespace ePuapExtractor
{
    public class Dokument
    {
        private String nazwa_nadawcy;
        private String tytul;
        private String data_utworzenia;
        private int liczba_zalacznikow;
        private List<Zalacznik> zalaczniki;
        private String informacje;
        private String nazwa_pliku_zrodlowego;
        private String katalog_zalacznikow;
        /// <summary>
        /// Form whose Logi builder and status label receive the messages written while saving.
        /// </summary>
        private MainForm forma;

        /// <summary>
        /// Starts with an empty attachment list, so saving with no attachments just creates the
        /// folder.
        /// </summary>
        public Dokument(String nazwa_pliku_zrodlowego, MainForm forma)
        {
            this.Nazwa_pliku_zrodlowego = nazwa_pliku_zrodlowego;
            this.Zalaczniki = new List<Zalacznik>();
            this.forma = forma;
        }

        /// <summary>
        /// These attributes set the caption shown for a property, or hide it with Browsable(false),
        /// when the object is bound to a grid.
        /// </summary>
        [DisplayName("Nadawca")]
        public string Nazwa_nadawcy { get => nazwa_nadawcy; set => nazwa_nadawcy = value; }
        [DisplayName("Tytuł")]
        public string Tytul { get => tytul; set => tytul = value; }
        public string Data_utworzenia { get => data_utworzenia; set => data_utworzenia = value; }
        [DisplayName("Załączników")]
        public int Liczba_zalacznikow { get => liczba_zalacznikow; set => liczba_zalacznikow = value; }
        public List<Zalacznik> Zalaczniki { get => zalaczniki; set => zalaczniki = value; }
        [Browsable(false)]
        public string Informacje { get => informacje; set => informacje = value; }
        [Browsable(false)]
        public string Nazwa_pliku_zrodlowego { get => nazwa_pliku_zrodlowego; set => nazwa_pliku_zrodlowego = value; }
        public string Katalog_zalacznikow { get => katalog_zalacznikow; set => katalog_zalacznikow = value; }

        public void Zapisz_zalaczniki()
        {
            // Declared outside the try so the outer catch can name the attachment that failed; it
            // stays empty if the failure happens before the loop.
            String nazwa_pliku = "";

            try
            {
                // Day and month have no leading zeros and the year has two digits at most, while
                // the time is zero-padded, e.g. 14:07:09 becomes "-14_07_09".
                String folder_docelowy = DateTime.Now.ToString("d_M_y-HH_mm_ss");
                String nazwa_symboliczna_pliku = Path.GetFileNameWithoutExtension(this.Nazwa_pliku_zrodlowego);

                // For source "pismo.xml" the folder ends in "-14_07_09_pismo". The path is
                // relative, so it lands in the current working directory, and saves within the
                // same second share one folder.
                folder_docelowy = folder_docelowy + "_" + nazwa_symboliczna_pliku;

                if (!Directory.Exists(folder_docelowy))
                {
                    Directory.CreateDirectory(folder_docelowy);
                }

                // Set before the loop, so it points at the folder even if a later attachment
                // fails.
                this.Katalog_zalacznikow = folder_docelowy;

                foreach (Zalacznik z in this.Zalaczniki)
                {
                    nazwa_pliku = z.Nazwa_pliku;

                    // Data holding this marker is a download link rather than base64, so it is
                    // saved as an internet shortcut for the user to open.
                    if (z.Dane_base64.Contains("file-download"))
                    {
                        forma.Logi.AppendLine("Jeden z plików trzeba będzie pobrać bezpośrednio ze strony e-puap po zalogowaniu, chodzi o plik: " + z.Nazwa_pliku);
                        using (StreamWriter sw = new StreamWriter(Sciezka_w_katalogu(folder_docelowy, "pobierz - " + z.Nazwa_pliku + ".url")))
                        {
                            sw.WriteLine("[InternetShortcut]");
                            sw.WriteLine("URL=" + z.Dane_base64);
                            sw.WriteLine("IconIndex=0");
                            sw.WriteLine("IconFile=");
                            sw.Flush();
                        }
                    }
                    else
                    {
                        try
                        {
                            // Any exception here, including invalid base64, triggers the fallback
                            // below. If the retry also throws, the outer catch ends the loop and
                            // later attachments are not written.
                            File.WriteAllBytes(Sciezka_w_katalogu(folder_docelowy, z.Nazwa_pliku), Convert.FromBase64String(z.Dane_base64));
                        }
                        catch (Exception)
                        {
                            // Fallback when the first write fails, for example on an overlong
                            // name: keeps at most the first 10 characters plus the extension.
                            String skrocona_nazwa = z.Nazwa_pliku.Substring(0, Math.Min(10, z.Nazwa_pliku.Length)) + " (skrocono)";
                            File.WriteAllBytes(Sciezka_w_katalogu(folder_docelowy, skrocona_nazwa + Path.GetExtension(z.Nazwa_pliku)), Convert.FromBase64String(z.Dane_base64));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.forma.Logi.AppendLine("Wystąpił błąd z ekstrakcją pliku [" + nazwa_pliku + "] - " + System.Environment.NewLine + " błąd wewnętrzny: " + ex.Message);
                this.forma.Logi.AppendLine();
                this.forma.Logi.AppendLine();
                // The status bar shows only a short notice, and the details stay in the log.
                this.forma.toolStripStatusLabel1.Text = "!! " + DateTime.Now.ToString("G") + ": wystąpił błąd podczas przetwarzania plików! sprawdź w logach (Aplikacja -> Logi)";
            }
        }

        private static String Sciezka_w_katalogu(String katalog, String nazwa)
        {
            // The trailing separator stops a sibling such as "dir2" from passing the prefix check
            // for "dir".
            String baza = Path.GetFullPath(katalog).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            String pelna = Path.GetFullPath(katalog + "/" + nazwa);
            // A name such as "../x.pdf" resolves above the folder, fails this check and throws.
            if (!pelna.StartsWith(baza, StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException("Nieprawidłowa nazwa pliku: " + nazwa);
            }
            return pelna;
        }

        public void otworz_katalog_zalacznikow()
        {
            Process.Start("explorer.exe", this.Katalog_zalacznikow);
        }
    }
}
