/*
 * Static helpers that open Word packages and pull out paragraph text, style names and heading
 * text, plus one that overwrites a single table cell. SearchInDocument returns positions of
 * top-level body elements whose text or style chain contains given strings. It walks each
 * paragraph's basedOn chain through GetInheritedStyles and tests substrings through ContainsAny.
 * The heading and text readers accept tracked revisions on a clone or an in-memory copy before
 * reading, so the file itself is not rewritten. GetWordParagraphs and GetWordParagraphs1 read the
 * raw package parts through System.IO.Packaging and report each paragraph to the console and a
 * message box.
 */
using ClosedXML.Excel;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.EMMA;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using OpenXmlPowerTools;
using Realtime.Common.Resources;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using WD = DocumentFormat.OpenXml.Wordprocessing;
using Y = System.Func<System.Xml.Linq.XElement, string>;

namespace Realtime.OpenXML.Toolkit
{
    /// <summary>
    /// Contains common Word tools
    /// </summary>
    public static class WordTools
    {
        /// <summary>
        /// Returns true if stringToSearch contains any of the elements in searchStrings using
        /// ordinal comparison.
        /// </summary>
        /// <param name="stringToSearch">
        /// String to search
        /// </param>
        /// <param name="searchStrings">
        /// Sequence of strings to search for
        /// </param>
        /// <returns>
        /// </returns>
        private static bool ContainsAny(string stringToSearch, IEnumerable<string> searchStrings)
        {
            // Ordinal, case-sensitive substring test that stops at the first hit. An empty
            // searchStrings gives false, and an empty search string matches anything because
            // string.Contains("") is true.
            foreach (string s in searchStrings) if (stringToSearch.Contains(s)) return true;
            return false;
        }

        /// <summary>
        /// Given a style, returns a sequence containing this style and the styles it inherits from,
        /// recursively.
        /// </summary>
        /// <param name="doc">
        /// A WordprocessingDocument object, opened for read
        /// </param>
        /// <param name="styleName">
        /// Id of style (w:styleId)
        /// </param>
        /// <returns>
        /// </returns>
        private static IEnumerable<string> GetInheritedStyles(WordprocessingDocument doc, string styleName)
        {
            // Cursor that moves up the basedOn chain, while styleName itself is always the first
            // item yielded.
            string localStyleName = styleName;
            XNamespace w = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";

            // Yielded before any lookup, so the sequence has at least one item even when no style
            // with this id exists.
            yield return styleName;
            while (true)
            {
                // Only paragraph-type styles are matched, so a character or table style with the
                // same id ends the chain. The styles part is queried again on every step.
                var style = doc
                    .MainDocumentPart
                    .StyleDefinitionsPart
                    .GetXDocument()
                    .Root
                    .Elements(w + "style")
                    .Where(e => (string)e.Attribute(w + "type") == "paragraph" &&
                        (string)e.Attribute(w + "styleId") == localStyleName
                    )
                    .FirstOrDefault();
                if (style == null)
                    yield break;
                // Example: if Heading1 is based on Normal and Normal has no basedOn, the sequence
                // is "Heading1", "Normal" and then ends here.
                string basedOn = (string)style.Elements(w + "basedOn").Attributes(w + "val").FirstOrDefault();
                if (basedOn == null) yield break;
                yield return basedOn;
                localStyleName = basedOn;
            }
        }

        /// <summary>
        /// Returns zero-based positions among all direct children of w:body, including tables and
        /// w:sectPr, not among paragraphs only. A null search list means that criterion is not
        /// applied.
        /// </summary>
        private static int[] SearchInDocument(WordprocessingDocument doc, IEnumerable<string> styleSearchString, IEnumerable<string> contentSearchString)
        {
            XNamespace w = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
            XName ns_r = w + "r";
            XName ns_ins = w + "ins";

            // First() throws InvalidOperationException if no paragraph style has w:default="1".
            // That default is given to every element without its own w:pStyle.
            string defaultStyleName = (string)doc
                .MainDocumentPart
                .StyleDefinitionsPart
                .GetXDocument()
                .Root
                .Elements(w + "style")
                .Where(style =>
                    (string)style.Attribute(w + "type") == "paragraph" &&
                    (string)style.Attribute(w + "default") == "1"
                )
                .First()
                .Attribute(w + "styleId");

            // The query is lazy, so it runs again, style-chain lookups included, for each non-null
            // search list below.
            var paragraphsThatHaveText = doc
                .MainDocumentPart
                .GetXDocument()
                .Root
                .Element(w + "body")
                .Elements()
                .Select((p, i) =>
                {
                    // Tables and other non-paragraph children have no w:pPr of their own, so they
                    // fall back to the default style name.
                    XElement pStyle = p.Elements(w + "pPr").Elements(w + "pStyle").FirstOrDefault();
                    string styleName = pStyle != null ? (string)pStyle.Attribute(w + "val") : defaultStyleName;
                    return new { Element = p, Index = i, StyleName = styleName };
                })
                .Select(i =>
                {
                    string text = null;
                    // Only w:t under direct w:r and w:ins children is read, so deleted text
                    // (w:delText), fields inside other wrappers, tabs and breaks add nothing.
                    if (i.Element.Name == w + "p")
                    {
                        text = i.Element.Elements()
                            .Where(z => z.Name == ns_r || z.Name == ns_ins)
                            .Descendants(w + "t")
                            .StringConcatenate(element => (string)element);
                    }
                    else
                    {
                        // Tables and other containers get the text of every nested paragraph, one
                        // per line, so a content match anywhere in a table returns the table's
                        // index.
                        text = i.Element.Descendants(w + "p").StringConcatenate(p =>
                            p.Elements()
                                .Where(z => z.Name == ns_r || z.Name == ns_ins)
                                .Descendants(w + "t")
                                .StringConcatenate(element => (string)element)
                                , Environment.NewLine);
                    }
                    return new
                    {
                        Element = i.Element,
                        StyleName = i.StyleName,
                        Index = i.Index,
                        Text = text,
                    };
                })
                .Select(i => new
                {
                    Element = i.Element,
                    StyleName = i.StyleName,
                    Index = i.Index,
                    Text = i.Text,
                    InheritedStyles = GetInheritedStyles(doc, i.StyleName).StringConcatenate(s => s, "\t"),
                });

            // Styles are matched against the tab-joined chain, e.g. "Heading1\tNormal". A search
            // for "Normal" therefore hits every paragraph based on Normal, and "Heading" hits
            // Heading1 through Heading9.
            int[] paragraphIndexesThatMatchedStyleSearch = null;
            if (styleSearchString != null)
            {
                paragraphIndexesThatMatchedStyleSearch =
                    paragraphsThatHaveText
                    .Where(i => ContainsAny(i.InheritedStyles, styleSearchString))
                    .Select(i => i.Index)
                    .ToArray();
            }

            int[] paragraphIndexesThatMatchedContentSearch = null;
            if (contentSearchString != null)
            {
                paragraphIndexesThatMatchedContentSearch =
                    paragraphsThatHaveText
                    .Where(i => ContainsAny(i.Text, contentSearchString))
                    .Select(i => i.Index)
                    .ToArray();
            }

            // When both lists ran, the result is their intersection in style-match order. When
            // only one ran, it is returned as is. When both inputs were null, the result is null,
            // not an empty array.
            int[] paragraphIndexes = null;
            if (paragraphIndexesThatMatchedStyleSearch != null &&
                paragraphIndexesThatMatchedContentSearch != null)
            {
                paragraphIndexes =
                    paragraphIndexesThatMatchedStyleSearch.Intersect(paragraphIndexesThatMatchedContentSearch).ToArray();
            }
            else if (paragraphIndexesThatMatchedContentSearch == null)
            {
                paragraphIndexes = paragraphIndexesThatMatchedStyleSearch;
            }
            else
            {
                paragraphIndexes = paragraphIndexesThatMatchedContentSearch;

            }
            return paragraphIndexes;
        }

        /// <summary>
        /// Given a sequence of strings, returns an array of paragraph numbers that match.
        /// </summary>
        /// <param name="filename">
        /// Filename of file to search
        /// </param>
        /// <param name="styleSearchString">
        /// Strings to match against the inherited paragraph styles of the document
        /// </param>
        /// <param name="contentSearchString">
        /// Strings to match against the content of the document
        /// </param>
        /// <returns>
        /// </returns>
        public static int[] SearchInDocument(string filename, IEnumerable<string> styleSearchString, IEnumerable<string> contentSearchString)
        {
            // Opened read-only. The ToArray calls inside the search finish the lazy query before
            // the document is disposed.
            using (WordprocessingDocument document = WordprocessingDocument.Open(filename, false))
            {
                return SearchInDocument(document, styleSearchString, contentSearchString);
            }
        }

        /// <summary>
        /// Given a string, returns an array of paragraph numbers that match.
        /// </summary>
        /// <param name="filename">
        /// Filename of file to search
        /// </param>
        /// <param name="styleSearchString">
        /// Strings to match against the inherited paragraph styles of the document
        /// </param>
        /// <param name="contentSearchString">
        /// Strings to match against the content of the document
        /// </param>
        /// <returns>
        /// </returns>
        public static int[] SearchInDocument(string filename, string styleSearchString, string contentSearchString)
        {
            // Wraps each single string in a one-item list, while null still means "do not filter
            // on this".
            return SearchInDocument(
                filename,
                styleSearchString == null ? null : new List<string>() { styleSearchString },
                contentSearchString == null ? null : new List<string>() { contentSearchString }
            );
        }

        /// <summary>
        /// The bytes are copied into an expandable MemoryStream, so AcceptRevisions and opening for
        /// edit change only the copy, never the file.
        /// </summary>
        public static string WriteSomeParaText(string pstrFileName)
        {
            byte[] byteArray = File.ReadAllBytes(pstrFileName);

            string strContents = string.Empty;
            using (MemoryStream mem = new MemoryStream())
            {
                mem.Write(byteArray, 0, byteArray.Length);
                using (WordprocessingDocument wDoc = WordprocessingDocument.Open(mem, true))
                {
                    RevisionAccepter.AcceptRevisions(wDoc);

                    var content = wDoc.MainDocumentPart.GetXDocument().Root;
                    // The first logical child of the document root is taken as the body. Each of
                    // its logical children is either handled as a paragraph or reported as a
                    // table.
                    foreach (var k in content.LogicalChildrenContent().First().LogicalChildrenContent())
                    {
                        if (k.Name == W.p)
                        {
                            // Texts are concatenated with no separator between paragraphs, e.g.
                            // "Ab" and "Cd" give "AbCd".
                            string ptext = k.LogicalChildrenContent().Where(e => e.Name == W.r).LogicalChildrenContent().Where(e => e.Name == W.t).Select(t => (string)t).StringConcatenate();
                            Console.WriteLine(@"Paragraph text >{0}<", ptext);
                            strContents += ptext;
                        }
                        else
                        {
                            // Anything that is not a paragraph is only logged and adds no text to
                            // the result.
                            Console.WriteLine(@"Table");
                        }
                    }
                }
            }
            return strContents;
        }

        /// <summary>
        /// Shows all paragraphs with their style names
        /// </summary>
        /// <param name="fileName"></param>
        public static void GetWordParagraphs(string fileName)
        {
            // Reads the package directly instead of through the SDK's typed parts.
            XNamespace w = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";

            XDocument mainXDoc = null;
            XDocument styleXDoc = null;
            using (Package wdPackage = Package.Open(fileName, FileMode.Open, FileAccess.Read))
            {
                // The main part is found by its relationship type rather than a fixed path. If it
                // or the styles relationship is absent, the XDocuments stay null and are then
                // dereferenced.
                PackageRelationship docPackageRelationship = wdPackage.GetRelationshipsByType("http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument").FirstOrDefault();
                if (docPackageRelationship != null)
                {
                    // Package-level targets resolve against the root, e.g. "word/document.xml"
                    // becomes "/word/document.xml".
                    Uri documentUri = PackUriHelper.ResolvePartUri(new Uri("/", UriKind.Relative), docPackageRelationship.TargetUri);
                    PackagePart documentPart = wdPackage.GetPart(documentUri);

                    // Note: you can't just call XDocument.Load(string), because it doesn't allow you to open the file with
                    // FileShare.ReadWrite (so if the file happens to be open in Word, it'll throw an exception).
                    mainXDoc = XDocument.Load(XmlReader.Create(documentPart.GetStream()));

                    PackageRelationship styleDocPackageRelationship = documentPart.GetRelationshipsByType("http://schemas.openxmlformats.org/officeDocument/2006/relationships/styles").FirstOrDefault();
                    if (styleDocPackageRelationship != null)
                    {
                        // The styles target is relative to the document part, so "styles.xml" next
                        // to "/word/document.xml" resolves to "/word/styles.xml".
                        Uri stylesUri = PackUriHelper.ResolvePartUri(documentUri, styleDocPackageRelationship.TargetUri);
                        styleXDoc = XDocument.Load(XmlReader.Create(wdPackage.GetPart(stylesUri).GetStream()));
                    }
                }
            }

            // Same default-style rule as in SearchInDocument, and it throws the same way when no
            // default paragraph style exists.
            string defaultStyle = (string)styleXDoc
            .Root
            .Elements(w + "style")
            .Where(style =>
                    (string)style.Attribute(w + "type") == "paragraph" &&
                    (string)style.Attribute(w + "default") == "1"
                  )
            .First()
            .Attribute(w + "styleId");

            // Descendants also picks up paragraphs inside tables. Text comes only from w:t in
            // direct w:r children, so inserted runs (w:ins) are left out.
            IEnumerable<Tuple<XElement, string, string>> listOfParagraphs = mainXDoc
            .Root
            .Element(w + "body")
            .Descendants(w + "p")
            .Select(para => new Tuple<XElement, XElement>(para, para.Elements(w + "pPr").Elements(w + "pStyle").FirstOrDefault()))
            .Select(ParaStyle => new Tuple<XElement, string>(ParaStyle.Item1, ParaStyle.Item2 != null ? (string)ParaStyle.Item2.Attribute(w + "val") : defaultStyle))
            .Select(para => new Tuple<XElement, string, string>(para.Item1, para.Item2, para.Item1.Elements(w + "r").Elements(w + "t").Aggregate(new StringBuilder(), (s, i) => s.Append((string)i), s => s.ToString())))
            ;

            StringBuilder sb = new StringBuilder();
            foreach (var r in listOfParagraphs)
            {
                Console.WriteLine("StyleName:{0} >{1}<", r.Item2, r.Item3);
                sb.AppendFormat("StyleName:{0} >{1}<", r.Item2, r.Item3);
                sb.Append(Environment.NewLine);
            }

            // The whole report is shown in one dialog after the package is closed. This needs a
            // Windows Forms context.
            MessageBox.Show(sb.ToString());
        }

        /// <summary>
        /// Returns the trimmed text of top-level body paragraphs whose style id contains
        /// pstrStyleName, joined by newlines. Paragraphs inside tables are not searched.
        /// </summary>
        public static string GetHeadingParagraphs(string pstrDocFileName, string pstrStyleName)
        {
            List<WD.Paragraph> lstHeadingParagraphs = new List<WD.Paragraph>();

            string strHeading = string.Empty;
            using (WordprocessingDocument wdFile = WordprocessingDocument.Open(pstrDocFileName, false))
            using (WordprocessingDocument wdDoc = (WordprocessingDocument)wdFile.Clone())
            {
                // Revisions are accepted on the clone, so the text read reflects the document with
                // all tracked changes accepted.
                RevisionAccepter.AcceptRevisions(wdDoc);

                // Contains is an ordinal substring test on the style id, so "Heading" selects
                // Heading1, Heading2 and so on. ToList materialises the list before the documents
                // are closed.
                lstHeadingParagraphs = wdDoc.MainDocumentPart.Document.Body.OfType<WD.Paragraph>().
                                       Where(p =>
                                               (p.ParagraphProperties != null) &&
                                               (p.ParagraphProperties.ParagraphStyleId != null) &&
                                               p.ParagraphProperties.ParagraphStyleId.Val.Value.Contains(pstrStyleName)
                                             )
                                       .ToList();
                wdDoc.Close();
            }
            foreach (WD.Paragraph para in lstHeadingParagraphs)
            {
                // Blank paragraphs are skipped. Texts "Intro", "  ", "Scope" give "Intro" followed
                // by a newline and "Scope".
                string strTrimmedPara = para.InnerText.Trim();
                if (!string.IsNullOrWhiteSpace(strTrimmedPara))
                {
                    if (strHeading == string.Empty)
                    {
                        strHeading = strTrimmedPara;
                    }
                    else
                    {
                        strHeading += Environment.NewLine + strTrimmedPara;
                    }
                }
            }
            return strHeading;
        }

        /// <summary>
        /// Same selection as GetHeadingParagraphs, but returns each distinct trimmed text once, in
        /// first-seen order.
        /// </summary>
        public static string[] GetHeadingParagraphsArray(string pstrDocFileName, string pstrStyleName)
        {
            List<WD.Paragraph> lstHeadingParagraphs = new List<WD.Paragraph>();

            using (WordprocessingDocument wdFile = WordprocessingDocument.Open(pstrDocFileName, false))
            using (WordprocessingDocument wdDoc = (WordprocessingDocument)wdFile.Clone())
            {
                RevisionAccepter.AcceptRevisions(wdDoc);

                lstHeadingParagraphs = wdDoc.MainDocumentPart.Document.Body.OfType<WD.Paragraph>().
                                       Where(p =>
                                               (p.ParagraphProperties != null) &&
                                               (p.ParagraphProperties.ParagraphStyleId != null) &&
                                               p.ParagraphProperties.ParagraphStyleId.Val.Value.Contains(pstrStyleName)
                                             )
                                       .ToList();
                wdDoc.Close();
            }

            var strParaArray = new ArrayList();
            foreach (WD.Paragraph para in lstHeadingParagraphs)
            {
                string strTrimmedPara = para.InnerText.Trim();
                if (!string.IsNullOrWhiteSpace(strTrimmedPara))
                {
                    // ArrayList.Contains uses string equality, so duplicates are removed only when
                    // case and spacing after trimming match exactly.
                    if (!strParaArray.Contains(strTrimmedPara))
                        strParaArray.Add(strTrimmedPara);
                }
            }
            // No match gives an empty array, not null.
            string[] paraReturn = (string[])strParaArray.ToArray(typeof(string));

            return paraReturn;
        }

        /// <summary>
        /// Returns the body's InnerText, which joins all text with no separators between paragraphs
        /// or cells.
        /// </summary>
        private static string GetWordDocContent(string strDoc)
        {
            string strContent;

            // File.Open with only a FileMode asks for read-write access with no sharing, so this
            // fails if the file is read-only or open elsewhere.
            using (FileStream fsSource = File.Open(strDoc, FileMode.Open))
            // Open a WordProcessing document for reading using the stream.
            using (WordprocessingDocument wordDoc = WordprocessingDocument.Open(fsSource, false))
            {
                // Assign a reference to the existing document body.
                strContent = wordDoc.MainDocumentPart.Document.Body.InnerText;

                // Close the handle explicitly.
                wordDoc.Close();
                fsSource.Close();
            }

            return strContent;
        }

        /// <summary>
        /// Takes the namespace from the element itself, so e must be a w:p. Only direct w:r/w:t
        /// children are read.
        /// </summary>
        public static string ParagraphText(XElement e)
        {
            //  NOTE: this function only handles runs of regular text - it does not handle other text-like elements,
            //  such as symbols, tab characters, or carriage returns.
            XNamespace w = e.Name.Namespace;
            return e.Elements(w + "r").Elements(w + "t").StringConcatenate(element => (string)element);
        }

        /// <summary>
        /// Works like GetWordParagraphs, but keeps only paragraphs whose effective style id is
        /// exactly "Strong" and gets their text through ParagraphText.
        /// </summary>
        public static void GetWordParagraphs1(string fileName)
        {
            XNamespace w = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";

            XDocument mainXDoc = null;
            XDocument styleXDoc = null;
            using (Package wdPackage = Package.Open(fileName, FileMode.Open, FileAccess.Read))
            {
                PackageRelationship docPackageRelationship = wdPackage.GetRelationshipsByType("http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument").FirstOrDefault();
                if (docPackageRelationship != null)
                {
                    Uri documentUri = PackUriHelper.ResolvePartUri(new Uri("/", UriKind.Relative), docPackageRelationship.TargetUri);
                    PackagePart documentPart = wdPackage.GetPart(documentUri);

                    // Note: you can't just call XDocument.Load(string), because it doesn't allow you to open the file with
                    // FileShare.ReadWrite (so if the file happens to be open in Word, it'll throw an exception).
                    mainXDoc = XDocument.Load(XmlReader.Create(documentPart.GetStream()));

                    PackageRelationship styleDocPackageRelationship = documentPart.GetRelationshipsByType("http://schemas.openxmlformats.org/officeDocument/2006/relationships/styles").FirstOrDefault();
                    if (styleDocPackageRelationship != null)
                    {
                        Uri stylesUri = PackUriHelper.ResolvePartUri(documentUri, styleDocPackageRelationship.TargetUri);
                        styleXDoc = XDocument.Load(XmlReader.Create(wdPackage.GetPart(stylesUri).GetStream()));
                    }
                }
            }

            string defaultStyle = (string)styleXDoc
            .Root
            .Elements(w + "style")
            .Where(style =>
                    (string)style.Attribute(w + "type") == "paragraph" &&
                    (string)style.Attribute(w + "default") == "1"
                  )
            .First()
            .Attribute(w + "styleId");

            // The style check is case-sensitive and exact, so paragraphs that inherit from
            // "Strong" through basedOn are not included.
            IEnumerable<Tuple<XElement, string, string>> listOfParagraphs = mainXDoc
            .Root
            .Element(w + "body")
            .Descendants(w + "p")
            .Select(para => new Tuple<XElement, XElement>(para, para.Elements(w + "pPr").Elements(w + "pStyle").FirstOrDefault()))
            .Select(ParaStyle => new Tuple<XElement, string>(ParaStyle.Item1, ParaStyle.Item2 != null ? (string)ParaStyle.Item2.Attribute(w + "val") : defaultStyle))
            .Select(para => new Tuple<XElement, string, string>(para.Item1, para.Item2, ParagraphText(para.Item1)))
            .Where(para => para.Item2 == "Strong")
            .Select(para => new Tuple<XElement, string, string>(para.Item1, para.Item2, para.Item3));

            StringBuilder sb = new StringBuilder();
            foreach (var r in listOfParagraphs)
            {
                Console.WriteLine("StyleName:{0} >{1}<", r.Item2, r.Item3);
                sb.AppendFormat("StyleName:{0} >{1}<", r.Item2, r.Item3);
                sb.Append(Environment.NewLine);
            }

            MessageBox.Show(sb.ToString());
        }

        /// <summary>
        /// Opens the file for editing and replaces, in place, the first text node of the first run
        /// of the first paragraph in the third cell of the second row of the first table. Other
        /// runs in that cell are left alone. If any step is missing, First or ElementAt throws. The
        /// change is saved when the document is disposed.
        /// </summary>
        public static void ChangeTextInCell(string filepath, string txt)
        {
            using (WordprocessingDocument doc = WordprocessingDocument.Open(filepath, true))
            {
                // Access the wordprocessingDocument.
                doc.MainDocumentPart.Document.Body.Elements<Table>().First().Elements<TableRow>().ElementAt(1).Elements<TableCell>().ElementAt(2).Elements<DocumentFormat.OpenXml.Wordprocessing.Paragraph>().First().Elements<DocumentFormat.OpenXml.Wordprocessing.Run>().First().Elements<DocumentFormat.OpenXml.Wordprocessing.Text>().First().Text = txt;
            }
        }
    }
}
