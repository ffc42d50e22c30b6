// Stand-in for Microsoft Office: Word and Excel through their interop types, which are not served
// here. Only the members that 6点公文伴侣 calls exist. It opens no Office window: a .docx is read
// for its paragraph text, which Word's "save as" writes again as RTF or as text; Excel only checks
// that its template is there.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DocumentFormat.OpenXml.Packaging;
using OpenXmlParagraph = DocumentFormat.OpenXml.Wordprocessing.Paragraph;

namespace Microsoft.Office.Interop.Word
{
    public enum WdSaveFormat
    {
        wdFormatText = 2,
        wdFormatRTF = 6,
        wdFormatUnicodeText = 7
    }

    public class Application
    {
        public Documents Documents { get; private set; }
        public bool Visible { get; set; }

        public Application()
        {
            Documents = new Documents();
        }

        public void Quit()
        {
            Documents.Clear();
        }
    }

    public class Documents : List<Document>
    {
        /// <summary>
        /// A new document whose text is that of the template file.
        /// </summary>
        public Document Add(ref object Template, object NewTemplate, object DocumentType, object Visible)
        {
            // Word's Add makes a new document based on a template such as a .dotx. Here the
            // template is read as the document itself and must be a .docx.
            return Open(ref Template);
        }

        public Document Open(ref object FileName)
        {
            Document document = new Document(ReadParagraphs(FileName.ToString()));
            Add(document);
            return document;
        }

        private static List<string> ReadParagraphs(string strPath)
        {
            // Word itself also opens .doc, .rtf and text files; this stub throws for all but
            // .docx.
            if (!Path.GetExtension(strPath).Equals(".docx", StringComparison.OrdinalIgnoreCase))
            {
                throw new NotSupportedException("The Word stand-in reads .docx files only: " + strPath);
            }
            using (WordprocessingDocument word = WordprocessingDocument.Open(strPath, false))
            {
                return word.MainDocumentPart.Document.Body.Descendants<OpenXmlParagraph>().Select(p => p.InnerText).ToList();
            }
        }
    }

    public class Document
    {
        private List<string> Paragraphs;

        public Document(List<string> paragraphs)
        {
            Paragraphs = paragraphs;
        }

        public void SaveAs(ref object FileName, ref object FileFormat)
        {
            WdSaveFormat format = (WdSaveFormat)FileFormat;
            if (format == WdSaveFormat.wdFormatRTF)
            {
                File.WriteAllText(FileName.ToString(), ToRtf(), Encoding.ASCII);
            }
            else
            {
                Encoding encoding = format == WdSaveFormat.wdFormatUnicodeText ? Encoding.Unicode : Encoding.Default;
                File.WriteAllText(FileName.ToString(), string.Join("\r\n", Paragraphs), encoding);
            }
        }

        /// <summary>
        /// Empty here, whereas Word's Close also removes the document from Documents. This list is
        /// emptied only by Quit.
        /// </summary>
        public void Close()
        {
        }

        private string ToRtf()
        {
            StringBuilder sb = new StringBuilder(@"{\rtf1\ansi\deff0{\fonttbl{\f0 SimSun;}}" + "\r\n");
            foreach (string paragraph in Paragraphs)
            {
                foreach (char c in paragraph)
                {
                    if (c == '\\' || c == '{' || c == '}')
                    {
                        sb.Append('\\').Append(c);
                    }
                    else if (c > 127)
                    {
                        sb.Append(@"\u").Append((int)(short)c).Append('?');
                    }
                    else
                    {
                        sb.Append(c);
                    }
                }
                sb.Append("\\par\r\n");
            }
            return sb.Append('}').ToString();
        }
    }
}

namespace Microsoft.Office.Interop.Excel
{
    public class Application
    {
        public Workbooks Workbooks { get; private set; }
        public bool Visible { get; set; }

        public Application()
        {
            Workbooks = new Workbooks();
        }
    }

    public class Workbooks : List<Workbook>
    {
        /// <summary>
        /// A new workbook made from the template file, which must exist.
        /// </summary>
        public Workbook Add(object Template)
        {
            string strPath = Template.ToString();
            if (!File.Exists(strPath))
            {
                throw new FileNotFoundException("Template not found", strPath);
            }
            Workbook workbook = new Workbook();
            base.Add(workbook);
            return workbook;
        }
    }

    public class Workbook
    {
    }
}
