/*
 * xUnit tests that pin down how XMLTools moves XML between files, strings and WinForms TreeViews,
 * plus its CSV conversion, point persistence and sorting. Each test writes its input into a
 * per-instance temporary folder through the File helper. The tree loaders are run through Load,
 * and Texts flattens the resulting tree to one string so a whole tree can be compared in one
 * assertion. Tree builds trees for the export tests from a flat list, where null steps back up a
 * level. Tests that change process-wide state, such as the current directory, restore it in a
 * finally block.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Realtime.Common.Toolkit;
using Xunit;

namespace Realtime.OpenXML.Toolkit.Tests
{
    public class XmlTests
    {
        /// <summary>
        /// Holds an XML declaration, a comment, a nested group and an empty element that has only
        /// an attribute, so each loader has to handle all of these node kinds.
        /// </summary>
        private const string Sample = "<?xml version=\"1.0\" encoding=\"utf-8\"?><!--parts--><Parts><Group name=\"bolts\"><Part id=\"1\">M8</Part></Group><Part id=\"2\"/></Parts>";
        /// <summary>
        /// xUnit creates a new instance for each test, so this field is set again for every test.
        /// </summary>
        private readonly string folder = Helpers.TempFolder();

        /// <summary>
        /// Overwrites any existing file with the same name and returns its full path for the
        /// loaders.
        /// </summary>
        private string File(string name, string content)
        {
            string file = Path.Combine(folder, name);
            System.IO.File.WriteAllText(file, content);
            return file;
        }

        /// <summary>The tree's texts as "text[child,child]".</summary>
        private static string Texts(TreeNodeCollection nodes)
        {
            // Recurses depth-first and adds brackets only when a node has children, so a Parts
            // node holding Group, which holds Part, gives "Parts[Group[Part]]".
            return string.Join(",", nodes.Cast<TreeNode>().Select(n => n.Text + (n.Nodes.Count > 0 ? "[" + Texts(n.Nodes) + "]" : "")));
        }

        private static string Load(Action<TreeView, string> loader, string file)
        {
            var tv = new TreeView();
            loader(tv, file);
            return Texts(tv.Nodes);
        }

        /// <summary>
        /// Each added child becomes the current node, so the next name nests under it, and null
        /// moves back to the parent. For example, ("r", "a", "b", null, "c") gives "r[a[b,c]]".
        /// </summary>
        private static TreeView Tree(string root, params string[] children)
        {
            var tv = new TreeView();
            TreeNode node = tv.Nodes.Add(root);
            foreach (string child in children)
                node = child == null ? node.Parent : node.Nodes.Add(child);
            return tv;
        }

        [Fact]
        public void Loaders_ShowTheFileInTheTreeView()
        {
            string file = File("sample.xml", Sample);
            Assert.Equal("Parts[Group[Part[M8]],Part]", Load(XMLTools.BuildTree, file));
            Assert.Equal("Parts[Group[Part[M8]],<Part id=\"2\" />]", Load(XMLTools.RenderXMLFile, file));
            Assert.Equal("Parts[Group[Part[M8]],<Part id=\"2\" />]", Load(XMLTools.BindTreeView, file));
            // LoadUpTreeView is expected under a fixed "root" node, labelling each node by its
            // name or id attribute value.
            Assert.Equal("root[bolts[1],2]", Load(XMLTools.LoadUpTreeView, file));
            // Expects Part to be labelled 1 with one child M8, which comes from the Size
            // attribute, and no node for the empty Note element.
            Assert.Equal("root[1[M8]]", Load(XMLTools.LoadUpTreeView, File("leaf.xml", "<Parts><Part id=\"1\"><Note/><Size v=\"M8\"/></Part></Parts>")));
            // The bool-returning loaders are wrapped in lambdas that assert true, so they fit
            // Load's Action signature.
            Assert.Equal("Parts[<Group name=\"bolts\">[<Part id=\"1\">[M8]],<Part id=\"2\" />]", Load((tv, f) => Assert.True(XMLTools.LoadXmlToTreeview(tv, f)), file));
            Assert.Equal("sample.xml[Parts[Group ( name = bolts ) [Part ( id = 1 ) [M8]],Part ( id = 2 ) ]]", Load((tv, f) => Assert.True(XMLTools.LoadXmlFileInTreeView(tv, f)), file));
            Assert.Equal("#document[<?xml version=\"1.0\" encoding=\"utf-8\"?>,<!--parts-->,<Parts>[<Group>[ATTRIBUTE: name[bolts],<Part>[ATTRIBUTE: id[1],M8]],<Part>[ATTRIBUTE: id[2]]]]", Load(XMLTools.initiatingTree, file));
            Assert.Equal("Parts[Group[<Attribute>:name[bolts],Part[<Attribute>:id[1],M8]],Part[<Attribute>:id[2]]]", Load(XMLTools.getTreeView, file));

            var tree = new TreeView();
            XMLTools.populateBaseNodes(tree, file);
            // Unlike the other loaders, attribute nodes here come after the element's children,
            // and the declaration and comment appear as their bare contents.
            Assert.Equal("version=\"1.0\" encoding=\"utf-8\",parts,Parts[Group[Part[M8,<Attribute>:id[1]],<Attribute>:name[bolts]],Part[<Attribute>:id[2]]]", Texts(tree.Nodes));
            // Nodes[2] is Parts, then Group, then its second child, which is the name attribute
            // node; it is expected to be coloured red.
            Assert.Equal(Color.Red, tree.Nodes[2].Nodes[0].Nodes[1].ForeColor);
        }

        [Fact]
        public void Loaders_ReportAFileThatIsNotXmlOrMissing()
        {
            string bad = File("bad.xml", "not xml");
            // Each loader is expected to produce exactly one entry in Helpers.AnswerBoxes for
            // malformed input.
            Assert.Single(Helpers.AnswerBoxes(() => XMLTools.RenderXMLFile(new TreeView(), bad)));
            Assert.Single(Helpers.AnswerBoxes(() => XMLTools.BindTreeView(new TreeView(), bad)));
            string missing = Path.Combine(folder, "missing.xml");
            // A missing file or an empty path is expected to give false rather than throw.
            Assert.False(XMLTools.LoadXmlFileInTreeView(new TreeView(), missing));
            Assert.False(XMLTools.LoadXmlToTreeview(new TreeView(), missing));
            Assert.False(XMLTools.LoadXmlFileInTreeView(new TreeView(), ""));
        }

        [Fact]
        public void TreeViewToXml_WritesTheNodes()
        {
            // The nulls make the tree "my root[Parts[Item[<a>1</a>],,<b/>]]". This covers a leaf
            // holding markup, an empty-text node and a name that contains a space.
            TreeView tv = Tree("my root", "Parts", "Item", "<a>1</a>", null, null, "", null, "<b/>");
            // The expected string wraps everything in <root> and turns the space into an
            // underscore. Nodes with children become open/close pairs, and leaves become "<text/>"
            // built from the raw text, so "" gives "</>".
            Assert.Equal(string.Join(Environment.NewLine, "<?xml version=\"1.0\" encoding=\"utf-8\" ?>", "<root>", "<my_root>", "<Parts>", "<Item>", "<<a>1</a>/>",
                "</Item>", "</>", "<<b/>/>", "</Parts>", "</my_root>", "</root>", ""), XMLTools.exportToXml(tv));

            string file = Path.Combine(folder, "tree.xml");
            XMLTools.ExportToXml(tv, file);
            // The file form leaves out the top node and writes leaf text verbatim, so the empty
            // node becomes a blank line.
            string[] lines = { "<?xml version=\"1.0\" encoding=\"utf-8\" ?>", "<Parts>", "<Item>", "<a>1</a>", "</Item>", "", "<b/>", "</Parts>" };
            Assert.Equal(lines, System.IO.File.ReadAllLines(file));
            XMLTools.SerializeTreeview(tv, file);
            // SerializeTreeview is expected to match ExportToXml except that it drops the blank
            // line from the empty node.
            Assert.Equal(lines.Where(l => l != ""), System.IO.File.ReadAllLines(file));

            // DirectoryNotFoundException derives from IOException, so ThrowsAny accepts it for the
            // missing "none" folder.
            Assert.ThrowsAny<IOException>(() => XMLTools.ExportToXml(tv, Path.Combine(folder, "none", "tree.xml")));

            XMLTools.TreeViewToXml(tv, file);
            var back = new TreeView();
            XMLTools.XmlToTreeView(back, file);
            // A round trip through TreeViewToXml and XmlToTreeView must reproduce the same node
            // texts and nesting.
            Assert.Equal(Texts(tv.Nodes), Texts(back.Nodes));
        }

        [Fact]
        public void GetXmlStringAndPrettyXml()
        {
            // By default only <, > and & are escaped, and quotes and newlines pass through.
            Assert.Equal("&lt;a&gt; &amp; \"q\" 'x'\n", XMLTools.GetXmlString("<a> & \"q\" 'x'\n"));
            // The true flag also turns quotes, apostrophes, LF, CR and tab into entities or
            // character references.
            Assert.Equal("&quot;q&quot; &apos;x&apos;&#xA;&#xD;&#x9;", XMLTools.GetXmlString("\"q\" 'x'\n\r\t", true));
            // A control character such as U+0001 is not allowed in XML, so an exception is
            // expected instead of output.
            Assert.Throws<InvalidOperationException>(() => XMLTools.GetXmlString("a\u0001"));

            // Each attribute is expected on its own line with a two-space indent, and the array
            // overload gives the same result from pre-split lines.
            string pretty = string.Join(Environment.NewLine, "<a", "  x=\"1\"", "  y=\"2\">", "  <b />", "</a>");
            Assert.Equal(pretty, XMLTools.PrettyXml("<a x=\"1\" y=\"2\"><b/></a>"));
            Assert.Equal(pretty, XMLTools.PrettyXml(new[] { "<a x=\"1\"", "y=\"2\">", "<b/>", "</a>" }));
        }

        [Fact]
        public void GetNodeInnerText_GivesTheSettingOrShowsAnError()
        {
            string file = File("config.xml", "<Config><Paths><Data>  /srv/data  </Data></Paths></Config>");
            // The element path is followed level by level, and the surrounding spaces are trimmed
            // from the result.
            Assert.Equal("/srv/data", XMLTools.GetNodeInnerText(file, "Config", "Paths", "Data"));
            string text = null;
            var boxes = Helpers.AnswerBoxes(() => text = XMLTools.GetNodeInnerText(file, "Config", "Paths", "Missing"));
            Assert.StartsWith("Error in critical file", boxes.Single());
            // A missing element shows one message and gives an empty string, not null.
            Assert.Equal("", text);
        }

        [Fact]
        public void IsNodeChildlessAndIsNodeRoot()
        {
            TreeNode root = Tree("root", "child").Nodes[0];
            Assert.False(XMLTools.IsNodeChildless(root));
            Assert.True(XMLTools.IsNodeChildless(root.Nodes[0]));
            Assert.True(XMLTools.IsNodeRoot(root));
            Assert.False(XMLTools.IsNodeRoot(root.Nodes[0]));
        }

        [Fact]
        public void CsvToXml_WritesAPartPerLine()
        {
            // The header "Part Number" is expected to become the element PartNumber, and the
            // trailing comma on the last row adds no field.
            string csv = "\"Part Number\",Name\n1,bolt\n2,nut,\n";
            string xml = Path.Combine(folder, "vendor.xml");
            Assert.True(XMLTools.DocumentConverter.Instance.CsvToXml(File("vendor.csv", csv), xml));
            Assert.Equal("<VendorParts><Part><PartNumber>1</PartNumber><Name>bolt</Name></Part><Part><PartNumber>2</PartNumber><Name>nut</Name></Part></VendorParts>",
                System.Xml.Linq.XElement.Load(xml).ToString(System.Xml.Linq.SaveOptions.DisableFormatting));
            Assert.False(XMLTools.DocumentConverter.Instance.CsvToXml(Path.Combine(folder, "none.csv"), xml));
            Assert.False(XMLTools.DocumentConverter.Instance.CsvToXml(File("unsaved.csv", csv), Path.Combine(folder, "none", "vendor.xml")));
            // A failed save is expected to write the target folder path to SimpleLog.log next to
            // the test binaries.
            Assert.Contains(Path.Combine(folder, "none"), System.IO.File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SimpleLog.log")));
            string quoted = Path.Combine(folder, "quoted.xml");
            // A quoted field keeps its comma, and a field beyond the header count ("spare") is
            // dropped.
            Assert.True(XMLTools.DocumentConverter.Instance.CsvToXml(File("quoted.csv", "Id,Name\n1,\"bolt, M8\"\n2,nut,spare\n"), quoted));
            Assert.Equal("<VendorParts><Part><Id>1</Id><Name>bolt, M8</Name></Part><Part><Id>2</Id><Name>nut</Name></Part></VendorParts>",
                System.Xml.Linq.XElement.Load(quoted).ToString(System.Xml.Linq.SaveOptions.DisableFormatting));

            // ConvertCsvToXml works on the relative path Testware\vendor.csv, so the current
            // directory is switched here and restored in finally.
            string current = Environment.CurrentDirectory;
            Environment.CurrentDirectory = folder;
            try
            {
                File("Testware\\vendor.csv", csv);
                XMLTools.ConvertCsvToXml();
                Assert.Equal(System.IO.File.ReadAllText(xml), System.IO.File.ReadAllText("Testware\\vendor.xml"));
            }
            finally
            {
                Environment.CurrentDirectory = current;
            }
        }

        [Fact]
        public void XMLWorkObjectPoints_WritesAppendsAndReadsBack()
        {
            string file = Path.Combine(folder, "points.xml");
            var points = new XMLTools.XMLWorkObjectPoints();
            // Values such as 0.1, -2 and 1e10 check that the numbers survive being written and
            // read back as text.
            var line = new ObjectPoint(1, "1A2", "LINE", new Point3D(0, 0.1, -2), new Point3D(1e10, 2.5, 3));
            var arc = new ObjectPoint(2, "1A3", "ARC", new Point3D(4, 5, 6), new Point3D(7, 8, 9));
            points.writeAppendXMLObjectPoints(file, new ObjectPoints { line });
            // The second call targets the same file, so reading it back must return both points in
            // the order they were written.
            points.writeAppendXMLObjectPoints(file, new ObjectPoints { arc });

            var read = XMLTools.XMLWorkObjectPoints.readXMLCollection(file);
            // Anonymous types compare by member values, so this checks the fields without relying
            // on ObjectPoint's own equality.
            Assert.Equal(new[] { line, arc }.Select(p => new { p.Id, p.Handle, p.EntityType, p.StartPoint, p.EndPoint }),
                read.Select(p => new { p.Id, p.Handle, p.EntityType, p.StartPoint, p.EndPoint }));
        }

        [Fact]
        public void SortXml_SortsAttributesAndElementsAtEveryDepth()
        {
            var doc = new XmlDocument();
            doc.LoadXml("<r><c z=\"1\" A=\"2\"><Y/><x b=\"1\" a=\"2\"/></c><B/></r>");
            XMLTools.XmlUtils.SortXml(doc);
            // The expected order is case-insensitive: B comes before c and x before Y, where an
            // ordinal sort would put Y first. Attributes sort the same way, so A comes before z.
            Assert.Equal("<r><B /><c A=\"2\" z=\"1\"><x a=\"2\" b=\"1\" /><Y /></c></r>", doc.OuterXml);
        }
    }
}
