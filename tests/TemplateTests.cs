/*
 * Checks the template files kept in a template folder beside the test binaries. The Word test
 * creates a new document from each .docx through Word automation, saves it as Unicode text, and
 * checks the first line and line count. It also checks that no two templates give the same text.
 * It then reads the page size of the four page templates directly with the Open XML SDK. The Excel
 * test adds each .xls as a workbook through Excel automation, then reads the same file with NPOI
 * to check the first sheet's name and header row.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using NPOI.HSSF.UserModel;
using Xunit;

namespace NewWriter.Tests
{
    /// <summary>
    /// 公文在线编排: each button's template, opened through the Office stand-in as Page_GeShi does.
    /// </summary>
    public class TemplateTests
    {
        private static string TemplatePath(string strName)
        {
            // Paths resolve against the base directory, so templates must be copied into the
            // output folder's template subfolder.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "template", strName);
        }

        [Fact]
        public void WordTemplates_EachOpensWithItsOwnTitle_PageTemplatesHaveTheirPageSize()
        {
            // Keys are template file names; values are the text each template's first line must
            // start with.
            Dictionary<string, string> dictTitle = new Dictionary<string, string>
            {
                { "xx_1.docx", "下行文（样式一）" }, { "xx_2.docx", "下行文（样式二）" }, { "xx_3.docx", "下行文（样式三）" }, { "xx_4.docx", "下行文（样式四）" },
                { "sx_1.docx", "上行文（样式一）" }, { "sx_2.docx", "上行文（样式二）" }, { "sx_3.docx", "上行文（样式三）" }, { "sx_4.docx", "上行文（样式四）" },
                { "hyjy_1.docx", "会议纪要" }, { "tz_1.docx", "通知" }, { "han_1.docx", "函" }, { "gg_1.docx", "公告" },
                { "tg_1.docx", "通告" }, { "ml_1.docx", "命令" }, { "cz_1.docx", "传真" }, { "zm_1.docx", "证明" },
                { "A4_1.docx", "A4 样式 1" }, { "A4_2.docx", "A4 样式 2" }, { "A4_3.docx", "A4 样式 3" }, { "A5_3.docx", "A5 样式" }
            };
            List<string> listText = new List<string>();
            foreach (KeyValuePair<string, string> pair in dictTitle)
            {
                // Page_GeShi.OpenNewWordTemplate, then saved as text as RtfUtil does
                Microsoft.Office.Interop.Word.Application m_word = new Microsoft.Office.Interop.Word.Application();
                object objTemplate = TemplatePath(pair.Key);
                // Passing the template path to Documents.Add creates a new document based on the
                // template rather than opening the file itself.
                Microsoft.Office.Interop.Word.Document doc = m_word.Documents.Add(ref objTemplate, Missing.Value, Missing.Value, Missing.Value);
                object objTxt = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
                object objFormat = Microsoft.Office.Interop.Word.WdSaveFormat.wdFormatUnicodeText;
                // Unicode text output is plain text that File.ReadAllLines can read line by line,
                // one paragraph per line.
                doc.SaveAs(ref objTxt, ref objFormat);
                string[] arrLines = File.ReadAllLines(objTxt.ToString());
                File.Delete(objTxt.ToString());

                Assert.StartsWith(pair.Value, arrLines[0]);
                // More than two lines means the template has content beyond its title. The file
                // name is the failure message.
                Assert.True(arrLines.Length > 2, pair.Key);
                listText.Add(string.Join("\n", arrLines));
            }
            // Distinct compares the joined texts, so equal counts mean no two templates produce
            // identical text, for example one file copied under another name.
            Assert.Equal(listText.Count, listText.Distinct().Count());

            // Sizes are in twentieths of a point, as w:pgSz stores them: 11906x16838 is A4
            // portrait, 16838x11906 A4 landscape, 8391x11906 A5 portrait. Select keeps the file
            // order, so each size lines up with its file.
            Assert.Equal(new[] { "11906x16838", "16838x11906", "11906x16838", "8391x11906" },
                new[] { "A4_1.docx", "A4_2.docx", "A4_3.docx", "A5_3.docx" }.Select(PageSize));
        }

        private static string PageSize(string strName)
        {
            using (WordprocessingDocument word = WordprocessingDocument.Open(TemplatePath(strName), false))
            {
                // Single throws unless the body has exactly one page size element, so each of
                // these templates must have a single section.
                PageSize size = word.MainDocumentPart.Document.Body.Descendants<PageSize>().Single();
                return size.Width.Value + "x" + size.Height.Value;
            }
        }

        [Fact]
        public void ExcelTemplates_OpenThroughTheStandIn_WithTheHeaderRowOfTheirTable()
        {
            // Each value pairs the expected first sheet name with the text of the table's first
            // header cell.
            Dictionary<string, string[]> dictSheet = new Dictionary<string, string[]>
            {
                { "hylcqd.xls", new[] { "会议流程清单", "序号" } }, { "hyzc.xls", new[] { "会议座次", "排号" } },
                { "jczc.xls", new[] { "就餐座次", "桌号" } }, { "zxpw.xls", new[] { "主席排位", "位次" } }
            };
            foreach (KeyValuePair<string, string[]> pair in dictSheet)
            {
                // Page_GeShi.OpenNewExcelTemplate
                var excelApp = new Microsoft.Office.Interop.Excel.Application();
                object objTemplate = TemplatePath(pair.Key);
                excelApp.Workbooks.Add(objTemplate);
                // Each pass uses its own Application, so exactly one workbook should be open after
                // the Add.
                Assert.Single(excelApp.Workbooks);

                using (FileStream fs = File.OpenRead(TemplatePath(pair.Key)))
                {
                    // HSSFWorkbook reads the binary .xls format the template files use.
                    NPOI.SS.UserModel.ISheet sheet = new HSSFWorkbook(fs).GetSheetAt(0);
                    Assert.Equal(pair.Value[0], sheet.SheetName);
                    Assert.Equal(pair.Value[1], sheet.GetRow(0).GetCell(0).StringCellValue);
                    // NPOI's LastCellNum is the last cell index plus one, so at least 4 means the
                    // header row fills four or more columns.
                    Assert.True(sheet.GetRow(0).LastCellNum >= 4, pair.Key);
                }
            }
        }
    }
}
