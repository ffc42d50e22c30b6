/*
 * Moves content between WPF RichTextBox controls, RTF or text strings, and files. Every load goes
 * through a TextRange from ContentStart to ContentEnd, so it replaces the box's whole document,
 * and SaveToString reads that same full range back out. Word files are first saved as RTF by a
 * Word instance in SaveWordAs and then loaded like an .rtf file. FromWordToRtf_Txt uses
 * ConvertInSta instead of Word when the source is already RTF or text.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Word = Microsoft.Office.Interop.Word;

namespace NewWriter
{
    /// <summary>
    /// RichTextBox 与 RTF、Word 文档之间的转换。.rtf、.txt 直接读取，.doc、.docx 经 Word 另存为 RTF。
    /// </summary>
    public class RtfUtil
    {
        public static void LoadRtf_FromString(RichTextBox rtb, string strRtf)
        {
            using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(strRtf)))
            {
                new TextRange(rtb.Document.ContentStart, rtb.Document.ContentEnd).Load(ms, DataFormats.Rtf);
            }
        }

        public static void LoadRtf_FromFile(RichTextBox rtb, string strPath)
        {
            using (FileStream fs = File.OpenRead(strPath))
            {
                new TextRange(rtb.Document.ContentStart, rtb.Document.ContentEnd).Load(fs, DataFormats.Rtf);
            }
        }

        /// <summary>
        /// 纯文本显示为一个段落
        /// </summary>
        public static void LoadRtf_FromString_Txt(RichTextBox rtb, string strText)
        {
            // Clearing first makes the text replace, not follow, what the box showed.
            rtb.Document.Blocks.Clear();
            rtb.Document.Blocks.Add(new Paragraph(new Run(strText)));
        }

        public static string SaveToString_Rtf(RichTextBox rtb)
        {
            return SaveToString(rtb.Document, DataFormats.Rtf);
        }

        public static void LoadWordToRichTextBox(string strPath, RichTextBox rtb)
        {
            // Lower-casing lets .TXT or .Rtf match; any other extension, or none, falls to the
            // Word branch.
            string strExtension = Path.GetExtension(strPath).ToLower();
            if (strExtension == ".txt")
            {
                LoadRtf_FromString_Txt(rtb, File.ReadAllText(strPath));
            }
            else if (strExtension == ".rtf")
            {
                LoadRtf_FromFile(rtb, strPath);
            }
            else
            {
                // Each Word load reuses this one file under the current directory and overwrites
                // the previous conversion. Nothing here creates the cache\fw folder, so it has to
                // exist already.
                string strRtf = Environment.CurrentDirectory + @"\cache\fw\00001.rtf";
                FromWordToRtf(strPath, strRtf);
                LoadRtf_FromFile(rtb, strRtf);
            }
        }

        /// <summary>
        /// Word 文档另存为 RTF
        /// </summary>
        public static void FromWordToRtf(string strWord, string strRtf)
        {
            SaveWordAs(strWord, strRtf, null);
        }

        /// <summary>
        /// 把 Word、RTF 或 TXT 文件同时存为 RTF 和纯文本
        /// </summary>
        public static void FromWordToRtf_Txt(string strSource, string strRtf, string strTxt)
        {
            string strExtension = Path.GetExtension(strSource).ToLower();
            if (strExtension == ".rtf")
            {
                // An RTF source is copied over strRtf unchanged, and only the text version is
                // built: the RTF is loaded into a FlowDocument and saved as text, so Word is never
                // started for it.
                File.Copy(strSource, strRtf, true);
                File.WriteAllText(strTxt, ConvertInSta(File.ReadAllText(strSource), DataFormats.Rtf, DataFormats.Text));
            }
            else if (strExtension == ".txt")
            {
                // Mirror case: the text is copied and the RTF is generated from it by the same
                // FlowDocument conversion.
                File.Copy(strSource, strTxt, true);
                File.WriteAllText(strRtf, ConvertInSta(File.ReadAllText(strSource), DataFormats.Text, DataFormats.Rtf));
            }
            else
            {
                SaveWordAs(strSource, strRtf, strTxt);
            }
        }

        private static void SaveWordAs(string strWord, string strRtf, string strTxt)
        {
            // A fresh Word instance serves one call. The finally reaches Quit even when Open or
            // SaveAs throws, though doc.Close is then skipped.
            Word.Application word = new Word.Application();
            try
            {
                object objWord = strWord;
                Word.Document doc = word.Documents.Open(ref objWord);
                object objRtf = strRtf;
                object objFormat = Word.WdSaveFormat.wdFormatRTF;
                // RTF is saved first, so when the second, Unicode text save fails, the RTF file is
                // already written.
                doc.SaveAs(ref objRtf, ref objFormat);
                if (strTxt != null)
                {
                    object objTxt = strTxt;
                    objFormat = Word.WdSaveFormat.wdFormatUnicodeText;
                    doc.SaveAs(ref objTxt, ref objFormat);
                }
                doc.Close();
            }
            finally
            {
                word.Quit();
            }
        }

        /// <summary>
        /// Writes the whole document in the given format to memory. It serves both a live box and
        /// the off-screen document built in ConvertInSta.
        /// </summary>
        private static string SaveToString(FlowDocument document, string strFormat)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                new TextRange(document.ContentStart, document.ContentEnd).Save(ms, strFormat);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        /// <summary>
        /// 在 STA 线程上用 FlowDocument 把文本从一种格式转成另一种，后台线程也可调用
        /// </summary>
        private static string ConvertInSta(string strInput, string strFromFormat, string strToFormat)
        {
            // These are filled inside the worker and read only after Join, which makes the
            // worker's writes visible here.
            string strResult = null;
            Exception error = null;
            Thread thread = new Thread(() =>
            {
                try
                {
                    // The FlowDocument is made inside the worker because WPF objects are tied to
                    // the thread that creates them.
                    FlowDocument document = new FlowDocument();
                    using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(strInput)))
                    {
                        new TextRange(document.ContentStart, document.ContentEnd).Load(ms, strFromFormat);
                    }
                    strResult = SaveToString(document, strToFormat);
                }
                catch (Exception ex)
                {
                    error = ex;
                }
            });
            // WPF text handling needs a single-threaded apartment, and the state can only be set
            // before Start.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (error != null)
            {
                throw error;
            }
            return strResult;
        }
    }
}
