// Stand-in for OpenXmlPowerTools, which NuGet does not serve here: only the members WordTools calls.
// RevisionAccepter accepts the tracked changes of the main document part and writes the result back.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DocumentFormat.OpenXml.Packaging;

namespace OpenXmlPowerTools
{
    public static class W
    {
        public static readonly XNamespace w = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
        public static readonly XName p = w + "p";
        public static readonly XName r = w + "r";
        public static readonly XName t = w + "t";
    }

    public static class RevisionAccepter
    {
        private static readonly string[] Unwrapped = { "ins", "moveTo" };
        private static readonly string[] Dropped = { "del", "moveFrom", "rPrChange", "pPrChange", "sectPrChange", "tblPrChange", "trPrChange", "tcPrChange", "tblGridChange", "numberingChange" };

        public static void AcceptRevisions(WordprocessingDocument doc)
        {
            MainDocumentPart part = doc.MainDocumentPart;
            XDocument xdoc;
            using (Stream stream = part.GetStream())
                xdoc = XDocument.Load(stream);

            xdoc.Descendants().Where(e => e.Name.Namespace == W.w && Dropped.Contains(e.Name.LocalName)).Remove();
            foreach (XElement e in xdoc.Descendants().Where(e => e.Name.Namespace == W.w && Unwrapped.Contains(e.Name.LocalName)).ToList())
                e.ReplaceWith(e.Nodes());

            using (Stream stream = part.GetStream(FileMode.Create, FileAccess.Write))
                xdoc.Save(stream);
            part.RemoveAnnotations<XDocument>();
            part.AddAnnotation(xdoc);
        }
    }

    public static class PtExtensions
    {
        /// <summary>
        /// The content children: property elements (pPr, rPr, sectPr, tblPr ...) and the table grid left out.
        /// </summary>
        public static IEnumerable<XElement> LogicalChildrenContent(this XElement element)
        {
            return element.Elements().Where(e => !e.Name.LocalName.EndsWith("Pr") && e.Name.LocalName != "tblGrid");
        }

        public static IEnumerable<XElement> LogicalChildrenContent(this IEnumerable<XElement> source)
        {
            return source.SelectMany(e => e.LogicalChildrenContent());
        }

        public static string StringConcatenate(this IEnumerable<string> source)
        {
            return string.Concat(source);
        }
    }
}
