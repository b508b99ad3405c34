/*
 * These are xUnit tests of WordTools, all run on one hand-built document. P, R, Del and Cell write
 * WordprocessingML fragments as strings, and Document saves them as the main part and the styles
 * part of a new docx. The document combines style inheritance, a table and tracked insertions and
 * deletions, so the tests can tell accepted text from raw runs and can check, by comparing bytes,
 * that the reading calls leave the file as it was. Console captures what a call prints and always
 * puts the old writer back.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using Xunit;

namespace Realtime.OpenXML.Toolkit.Tests
{
    public class WordTests
    {
        /// <summary>
        /// Each root element carries Ns, so the w: prefix binds to the WordprocessingML namespace.
        /// </summary>
        private const string Ns = "xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"";

        private static string P(string style, string runs)
        {
            // With a null style there is no pPr, so the paragraph takes the default style, Normal.
            return "<w:p>" + (style == null ? "" : "<w:pPr><w:pStyle w:val=\"" + style + "\"/></w:pPr>") + runs + "</w:p>";
        }

        private static string R(string text)
        {
            return "<w:r><w:t xml:space=\"preserve\">" + text + "</w:t></w:r>";
        }

        private static string Del(string text)
        {
            // The deleted text sits in w:delText, so "removed" and "Old" must disappear from any
            // text read after the revisions are accepted.
            return "<w:del w:id=\"1\" w:author=\"A\"><w:r><w:delText>" + text + "</w:delText></w:r></w:del>";
        }

        private static string Cell(string text)
        {
            // Each cell holds one paragraph without a style, so cell text also carries Normal.
            return "<w:tc>" + P(null, R(text)) + "</w:tc>";
        }

        /// <summary>
        /// A document as Word writes it: default paragraph style Normal, Section (named "section title") based on Chapter, a table
        /// and tracked changes. Body children: 0 Chapter "Intro", 1 plain paragraph with an insertion and a
        /// deletion, 2 table, 3 Section "Details" with a deletion, 4 Strong "Bold words", 5 Chapter "Intro", 6 sectPr.
        /// </summary>
        private static string Document()
        {
            // Every call makes a new folder, so a test that changes the file leaves the other
            // tests' copies alone.
            string file = Path.Combine(Helpers.TempFolder(), "doc.docx");
            string styles = "<w:styles " + Ns + ">" +
                "<w:style w:type=\"paragraph\" w:default=\"1\" w:styleId=\"Normal\"><w:name w:val=\"Normal\"/></w:style>" +
                "<w:style w:type=\"paragraph\" w:styleId=\"Chapter\"><w:name w:val=\"Chapter\"/><w:basedOn w:val=\"Normal\"/></w:style>" +
                "<w:style w:type=\"paragraph\" w:styleId=\"Section\"><w:name w:val=\"section title\"/><w:basedOn w:val=\"Chapter\"/></w:style>" +
                "<w:style w:type=\"paragraph\" w:styleId=\"Strong\"><w:name w:val=\"Strong\"/></w:style></w:styles>";
            string body = "<w:document " + Ns + "><w:body>" +
                P("Chapter", R("Intro")) +
                P(null, R("plain text ") + "<w:ins w:id=\"2\" w:author=\"A\">" + R("added") + "</w:ins>" + Del("removed")) +
                "<w:tbl><w:tblPr/><w:tr>" + Cell("a1") + Cell("b1") + Cell("c1") + "</w:tr><w:tr>" + Cell("a2") + Cell("b2") + Cell("c2") + "</w:tr></w:tbl>" +
                P("Section", Del("Old") + R("Details ")) +
                P("Strong", R("Bold words")) +
                P("Chapter", R("Intro")) +
                "<w:sectPr/></w:body></w:document>";
            // Disposing the package writes both parts to the file.
            using (var doc = WordprocessingDocument.Create(file, WordprocessingDocumentType.Document))
            {
                MainDocumentPart main = doc.AddMainDocumentPart();
                using (var writer = new StreamWriter(main.GetStream()))
                    writer.Write(body);
                using (var writer = new StreamWriter(main.AddNewPart<StyleDefinitionsPart>().GetStream()))
                    writer.Write(styles);
            }
            return file;
        }

        private static string Console(Action call)
        {
            var output = new StringWriter();
            TextWriter old = System.Console.Out;
            // Console.Out is shared by the whole process, so the finally block restores it even
            // when the call throws.
            System.Console.SetOut(output);
            try
            {
                call();
            }
            finally
            {
                System.Console.SetOut(old);
            }
            return output.ToString();
        }

        [Fact]
        public void SearchInDocument_MatchesInheritedStylesAndContent()
        {
            string file = Document();
            // Section is based on Chapter, so child 3 matches "Chapter" as well.
            Assert.Equal(new[] { 0, 3, 5 }, WordTools.SearchInDocument(file, "Chapter", null));
            Assert.Equal(new[] { 3 }, WordTools.SearchInDocument(file, "Section", null));
            // "added" sits inside w:ins and is still found by the content search.
            Assert.Equal(new[] { 1 }, WordTools.SearchInDocument(file, null, "added"));
            Assert.Equal(new[] { 0, 5 }, WordTools.SearchInDocument(file, "Chapter", "Intro"));
            // With arrays, a child matches when it has one of the styles and one of the texts: 1
            // is the Normal paragraph containing "text", and 2 is the table whose cells hold "b2".
            Assert.Equal(new[] { 1, 2 }, WordTools.SearchInDocument(file, new[] { "Normal" }, new[] { "text", "b2" }));
        }

        [Fact]
        public void WriteSomeParaText_ReadsAcceptedTextWithoutChangingTheFile()
        {
            string file = Document();
            byte[] before = File.ReadAllBytes(file);
            string text = null;
            string printed = Console(() => text = WordTools.WriteSomeParaText(file));

            // Worked out: "added" is kept, "removed" and "Old" are dropped, the table's cell texts
            // are left out, and the pieces are joined without separators.
            Assert.Equal("Introplain text addedDetails Bold wordsIntro", text);
            // One line is printed per body child; the table prints only "Table", and sectPr prints
            // nothing.
            Assert.Equal(new[] { "Paragraph text >Intro<", "Paragraph text >plain text added<", "Table", "Paragraph text >Details <",
                "Paragraph text >Bold words<", "Paragraph text >Intro<" }, printed.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
            // Equal bytes show that the revisions were accepted in memory only.
            Assert.Equal(before, File.ReadAllBytes(file));
        }

        [Fact]
        public void GetWordParagraphs_PrintsAndShowsEachParagraphWithItsStyle()
        {
            string file = Document();
            System.Collections.Generic.List<string> boxes = null;
            string printed = Console(() => boxes = Helpers.AnswerBoxes(() => WordTools.GetWordParagraphs(file)));

            // Here the revisions are not accepted, so paragraph 1 prints without "added", and the
            // cell paragraphs are listed after it as Normal paragraphs.
            Assert.StartsWith("StyleName:Chapter >Intro<" + Environment.NewLine + "StyleName:Normal >plain text <" + Environment.NewLine + "StyleName:Normal >a1<", printed);
            // 11 lines: two paragraphs before the table, six cells, and three paragraphs after it.
            Assert.Equal(11, printed.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).Length);
            // The single box shows exactly what was printed.
            Assert.Equal(printed, boxes.Single());

            printed = Console(() => boxes = Helpers.AnswerBoxes(() => WordTools.GetWordParagraphs1(file)));
            // GetWordParagraphs1 prints only the paragraph styled Strong.
            Assert.Equal("StyleName:Strong >Bold words<" + Environment.NewLine, printed);
            Assert.Equal(printed, boxes.Single());
        }

        [Fact]
        public void GetHeadingParagraphs_GivesAcceptedTextsOfTheStyleAndLeavesTheFile()
        {
            string file = Document();
            byte[] before = File.ReadAllBytes(file);
            // "e" picks the Chapter and Section paragraphs but not Normal or Strong; "Details "
            // comes back trimmed and without "Old", and the texts are joined by NewLine with none
            // at the end.
            Assert.Equal("Intro" + Environment.NewLine + "Details" + Environment.NewLine + "Intro", WordTools.GetHeadingParagraphs(file, "e"));
            // The array holds each text once, in the order first seen, so the second "Intro" is
            // dropped.
            Assert.Equal(new[] { "Intro", "Details" }, WordTools.GetHeadingParagraphsArray(file, "e"));
            Assert.Equal(before, File.ReadAllBytes(file));
        }

        [Fact]
        public void ParagraphText_JoinsTheTextOfTheRuns()
        {
            XElement p = XElement.Parse("<w:p " + Ns + "><w:pPr/>" + R("one ") + R("two") + "</w:p>");
            // pPr adds nothing, and the spaces inside the runs are kept.
            Assert.Equal("one two", WordTools.ParagraphText(p));
            // The separator goes only between items; the dashes inside the items stay.
            Assert.Equal("-1 - 2-", new[] { "-1", "2-" }.StringConcatenate(s => s, " - "));
        }

        [Fact]
        public void ChangeTextInCell_ChangesTheThirdCellOfTheSecondRow()
        {
            string file = Document();
            WordTools.ChangeTextInCell(file, "new");
            using (var doc = WordprocessingDocument.Open(file, false))
            {
                var table = doc.MainDocumentPart.Document.Body.Elements<DocumentFormat.OpenXml.Wordprocessing.Table>().Single();
                // c2, the third cell of the second row, is replaced by "new", and the other cells
                // are unchanged.
                Assert.Equal("a1b1c1a2b2new", table.InnerText);
                // The body still has its seven children, so no paragraph or table was added.
                Assert.Equal(7, doc.MainDocumentPart.Document.Body.ChildElements.Count);
            }
        }
    }
}
