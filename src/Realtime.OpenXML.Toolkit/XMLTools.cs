/*
 * Loads XML files into Windows Forms TreeView controls in several display styles, writes TreeView
 * contents back out as XML, and adds helpers for escaping text, pretty printing, reading one
 * setting, converting CSV to XML, storing object points and sorting a document. Most loaders
 * recurse over an XDocument or XmlDocument and usually add one tree node per XML node, while one
 * streams the file once with XmlTextReader. Some writers pair with particular loaders: exportToXml
 * and populateTreeview share an underscore-for-space mapping, and TreeViewToXml and XmlToTreeView
 * share a TreeViewNode/value format. Error handling differs per method: some show a message box,
 * some log through SimpleLog and return false, some log and rethrow, and others let exceptions
 * reach the caller.
 */
#region Using

using ClosedXML.Excel;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using Realtime.Common.Toolkit;
using SimpleLogger;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;

#endregion

namespace Realtime.OpenXML.Toolkit
{
    /// <summary>
    /// Every member acts only on its arguments; the only shared state is the lazily created
    /// DocumentConverter instance.
    /// </summary>
    public static class XMLTools
    {
        /// <summary>
        /// Appends the root to the tree without clearing existing nodes, and labels it with the
        /// local name, so a namespace prefix never shows.
        /// </summary>
        public static void BuildTree(System.Windows.Forms.TreeView ptv, string pstrFileNameFull)
        {
            XDocument doc = XDocument.Load(pstrFileNameFull);

            TreeNode rootNode = new TreeNode(doc.Root.Name.LocalName);
            ptv.Nodes.Add(rootNode);
            BuildNodes(rootNode, doc.Root);
        }

        static void BuildNodes(TreeNode pTreeNode, XElement pxElement)
        {
            // Only element and text children become tree nodes; comments, processing instructions
            // and CDATA sections fall through the switch and are dropped, and text shows as a leaf
            // holding its value.
            foreach (XNode node in pxElement.Nodes())
            {
                switch (node.NodeType)
                {
                    case XmlNodeType.Element:
                        XElement elem = node as XElement;
                        TreeNode newNode = new TreeNode(elem.Name.LocalName);
                        pTreeNode.Nodes.Add(newNode);
                        BuildNodes(newNode, elem);
                        break;
                    case XmlNodeType.Text:
                        XText text = node as XText;
                        pTreeNode.Nodes.Add(new TreeNode(text.Value));
                        break;
                }
            }
        }

        #region Xml TreeView handling

        public static void RenderXMLFile(System.Windows.Forms.TreeView ptv, string pstrFileNameFull)
        {
            try
            {
                // The file is decoded as UTF-8 before parsing, so the encoding named in its
                // declaration is not used to read it.
                string xmlText = File.ReadAllText(pstrFileNameFull, Encoding.UTF8);
                var xmlDoc = new XmlDocument();
                xmlDoc.LoadXml(xmlText);
                // Clearing only after a successful parse keeps the previous tree on screen when
                // the file is malformed; any failure ends in a message box and is not rethrown.
                ptv.Nodes.Clear();
                ptv.Nodes.Add(new TreeNode(xmlDoc.DocumentElement.Name));
                TreeNode tNode = ptv.Nodes[0];
                AddNodeWithLeafXml(xmlDoc.DocumentElement, tNode);
            }
            catch (XmlException xe)
            {
                MessageBox.Show(xe.Message);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Mirrors the XmlNode tree: a node with children gets its Name, a node without children is
        /// relabeled with its trimmed OuterXml. For
        /// &lt;a&gt;&lt;b&gt;hi&lt;/b&gt;&lt;c/&gt;&lt;/a&gt; the tree is a → b → hi and a → &lt;c
        /// /&gt;, because the text node first added as #text is renamed to hi.
        /// </summary>
        private static void AddNodeWithLeafXml(XmlNode pxNode, TreeNode pTreeNode)
        {
            if (pxNode.HasChildNodes)
            {
                XmlNode xNode;
                TreeNode tNode;
                XmlNodeList xNodeList;
                xNodeList = pxNode.ChildNodes;
                int i;
                for (i = 0; i <= xNodeList.Count - 1; i++)
                {
                    xNode = pxNode.ChildNodes[i];
                    pTreeNode.Nodes.Add(new TreeNode(xNode.Name));
                    // Reading back by index i assumes pTreeNode had no children before this loop,
                    // so the i-th added node sits at position i.
                    tNode = pTreeNode.Nodes[i];
                    AddNodeWithLeafXml(xNode, tNode);
                }
            }
            else
            {
                pTreeNode.Text = pxNode.OuterXml.Trim();
            }
        }

        /// <summary>
        /// Shows the children of the document element as top-level nodes, leaving the document
        /// element itself out, and turns underscores in names back into spaces, the reverse of what
        /// exportToXml writes.
        /// </summary>
        private static void populateTreeview(System.Windows.Forms.TreeView ptv, string pstrFileNameFull)
        {
            try
            {
                // Populate tree view from xml file
                var xmlDoc = new XmlDocument();
                xmlDoc.Load(pstrFileNameFull);

                ptv.Nodes.Clear();

                foreach (XmlNode item in xmlDoc.DocumentElement.ChildNodes)
                {
                    TreeNode tn = new TreeNode(restoreSpace(item.Name));
                    addTreeNode(item, tn);
                    ptv.Nodes.Add(tn);
                }
                ptv.ExpandAll();
            }
            catch (XmlException xe)
            {
                MessageBox.Show(xe.Message);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Unlike AddNodeWithLeafXml, leaves keep their node Name, so text content shows as #text
        /// rather than its value; only the structure is shown.
        /// </summary>
        private static void addTreeNode(XmlNode xmlNode, TreeNode treeNode)
        {
            if (xmlNode.HasChildNodes)
            {
                XmlNode xNode;
                TreeNode tNode;
                XmlNodeList xNodeList;
                xNodeList = xmlNode.ChildNodes;
                int i;
                for (i = 0; i <= xNodeList.Count - 1; i++)
                {
                    xNode = xmlNode.ChildNodes[i];
                    treeNode.Nodes.Add(new TreeNode(restoreSpace(xNode.Name)));
                    tNode = treeNode.Nodes[i];
                    addTreeNode(xNode, tNode);
                }
            }
        }

        /// <summary>
        /// Builds the XML as a string without touching disk: each top-level tree node becomes a
        /// child of a fixed root element, and spaces in node text become underscores, so "Part No"
        /// is written as &lt;Part_No&gt;. populateTreeview reverses this, which also turns any
        /// underscore that was in the original text into a space.
        /// </summary>
        public static string exportToXml(System.Windows.Forms.TreeView ptv)
        {
            StringWriter sr = new StringWriter();
            sr.Flush();
            sr.WriteLine("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
            sr.WriteLine("<root>");
            foreach (TreeNode tn in ptv.Nodes)
            {
                sr.WriteLine("<" + trimSpace(tn.Text) + ">");
                saveNode(tn.Nodes, sr);
                sr.WriteLine("</" + trimSpace(tn.Text) + ">");
            }
            sr.WriteLine("</root>");
            sr.Close();
            return sr.ToString();
        }

        /// <summary>
        /// Nodes with children get an opening and a closing tag, while childless nodes become
        /// self-closing, so a childless "Item A" is written as &lt;Item_A/&gt;. Top-level nodes in
        /// exportToXml always get a pair, even without children.
        /// </summary>
        private static void saveNode(TreeNodeCollection tnc, StringWriter sr)
        {
            foreach (TreeNode tn in tnc)
            {
                if (tn.Nodes.Count > 0)
                {
                    sr.WriteLine("<" + trimSpace(tn.Text) + ">");
                    saveNode(tn.Nodes, sr);
                    sr.WriteLine("</" + trimSpace(tn.Text) + ">");
                }
                else
                {
                    sr.WriteLine("<" + trimSpace(tn.Text) + "/>");
                }
            }
        }

        private static string trimSpace(string str)
        {
            return str.Replace(' ', '_');
        }

        private static string restoreSpace(string str)
        {
            return str.Replace('_', ' ');
        }

        /// <summary>
        /// Adds a node labeled root without clearing the tree, then fills it from the element
        /// hierarchy, labeling nodes by attribute values rather than element names.
        /// </summary>
        public static void LoadUpTreeView(System.Windows.Forms.TreeView ptv, string pstrFileNameFull)
        {
            XElement xElem = XElement.Load(pstrFileNameFull);
            TreeNode node = ptv.Nodes.Add("root");
            LoadElements(xElem, node);
        }

        /// <summary>
        /// Four cases per child element: with children and an attribute, it becomes a node named by
        /// its first attribute's value and recursion goes under it; with children but no attribute,
        /// its children merge into the current node; a leaf with an attribute becomes a leaf node;
        /// a leaf without one is dropped. For &lt;g name="G"&gt;&lt;x&gt;&lt;i
        /// id="1"/&gt;&lt;/x&gt;&lt;/g&gt; the result is root → G → 1.
        /// </summary>
        static void LoadElements(XElement xElem, TreeNode treeNode)
        {
            foreach (XElement el in xElem.Elements())
            {
                if (el.HasElements)
                {
                    if (el.FirstAttribute != null)
                    {
                        TreeNode newTreeNode = treeNode.Nodes.Add(el.FirstAttribute.Value);
                        LoadElements(el, newTreeNode);
                    }
                    else
                    {
                        LoadElements(el, treeNode);
                    }
                }
                else if (el.FirstAttribute != null)
                {
                    treeNode.Nodes.Add(el.FirstAttribute.Value);
                }
            }
        }

        /// <summary>
        /// For a node with children, each attribute is appended to its label as " name: value"
        /// before the children are added. A leaf is relabeled with its trimmed OuterXml, which
        /// already carries its attributes. Using the index returned by Nodes.Add finds the new
        /// child even when pTreeNode already had nodes.
        /// </summary>
        private static void AddNodeWithAttributes(XmlNode pxNode, TreeNode pTreeNode)
        {
            if (pxNode.HasChildNodes)
            {
                XmlNodeList xNodeList;
                foreach (XmlAttribute att in pxNode.Attributes)
                {
                    pTreeNode.Text = pTreeNode.Text + " " + att.Name + ": " + att.Value;
                }
                xNodeList = pxNode.ChildNodes;
                for (int i = 0; i < xNodeList.Count; i++)
                {
                    XmlNode xNode = pxNode.ChildNodes[i];
                    TreeNode tNode = pTreeNode.Nodes[pTreeNode.Nodes.Add(new TreeNode(xNode.Name))];
                    AddNodeWithAttributes(xNode, tNode);
                }
            }
            else
            {
                pTreeNode.Text = pxNode.OuterXml.Trim();
            }
        }

        /// <summary>
        /// Walks the document's own children, so the XML declaration, comments and the document
        /// element each get a top-level node. Each node is keyed by Name and labeled by Value,
        /// falling back to Name when Value is null, as it is for elements. Load errors propagate,
        /// since there is no try block here.
        /// </summary>
        public static void populateBaseNodes(System.Windows.Forms.TreeView ptv, string pstrFileNameFull)
        {
            var xmlDoc = new XmlDocument();
            xmlDoc.Load(pstrFileNameFull);

            ptv.Nodes.Clear();
            ptv.BeginUpdate();

            foreach (XmlNode xmlNode in xmlDoc.ChildNodes)
            {
                string xnName = xmlNode.Name == null ? "" : xmlNode.Name;
                string xnValue = xmlNode.Value == null ? xmlNode.Name : xmlNode.Value;

                TreeNode parentTreeNode = ptv.Nodes.Add(xnName, xnValue);

                //Adding the Xml Atributes
                if (xmlNode.Attributes != null && xmlNode.Attributes.Count > 0)
                {
                    // Each attribute becomes a red "<Attribute>:name" node holding one purple
                    // child with the value. At this level they come before the element's content,
                    // because AddChildNodes runs afterwards.
                    foreach (XmlAttribute attribute in xmlNode.Attributes)
                    {
                        TreeNode xnAttributeTree = new TreeNode();

                        string attrName = attribute.Name;
                        string attrValue = attribute.Value;

                        xnAttributeTree.Name = attrName;
                        xnAttributeTree.ForeColor = Color.Red;
                        xnAttributeTree.Text = "<Attribute>:" + attrName;

                        TreeNode childTreeNode = new TreeNode();
                        childTreeNode.Name = attrName;
                        childTreeNode.Text = attrValue;
                        childTreeNode.ForeColor = Color.Purple;

                        xnAttributeTree.Nodes.Add(childTreeNode);
                        parentTreeNode.Nodes.Add(xnAttributeTree);
                    }
                }

                AddChildNodes(xmlNode, parentTreeNode);
            }

            ptv.EndUpdate();
            ptv.Refresh();
        }

        /// <summary>
        /// Recursively expand all the nodes in the Xml Tree
        /// </summary>
        /// <param name="pxNode">System.Xml.XmlNode</param>
        /// <param name="pTreeNode">System.Windows.Forms.TreeNode</param>
        private static void AddChildNodes(XmlNode pxNode, TreeNode pTreeNode)
        {
            // Here the recursion runs before the attributes are added, so under every nested
            // element the attribute nodes follow its children, the reverse of the top level in
            // populateBaseNodes. Text nodes show their text, since their Value is set, and are
            // keyed #text.
            TreeNode treeNode = null;
            if (pxNode.HasChildNodes)
            {
                foreach (XmlNode xChildNode in pxNode.ChildNodes)
                {
                    string xnName = xChildNode.Name == null ? "" : xChildNode.Name;
                    string xnValue = xChildNode.Value == null ? xChildNode.Name : xChildNode.Value;

                    treeNode = pTreeNode.Nodes.Add(xnName, xnValue);

                    AddChildNodes(xChildNode, treeNode);

                    //Adding the Xml Atributes
                    if (xChildNode.Attributes != null && xChildNode.Attributes.Count > 0)
                    {
                        foreach (XmlAttribute attribute in xChildNode.Attributes)
                        {
                            TreeNode xnAttributeTree = new TreeNode();

                            string attrName = attribute.Name;
                            string attrValue = attribute.Value;

                            xnAttributeTree.Name = attrName;

                            //Node Formatting
                            xnAttributeTree.Text = "<Attribute>:" + attrName;
                            xnAttributeTree.ForeColor = Color.Red;
                            xnAttributeTree.Text = "<Attribute>:" + attrName;

                            TreeNode childTreeNode = new TreeNode();
                            childTreeNode.Name = attrName;
                            childTreeNode.Text = attrValue;
                            childTreeNode.ForeColor = Color.Purple;

                            xnAttributeTree.Nodes.Add(childTreeNode);
                            // Attributes attach to treeNode, the node just made for xChildNode,
                            // not to pTreeNode.
                            treeNode.Nodes.Add(xnAttributeTree);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads the xml into the tree view starting at the root element
        /// </summary>
        public static void getTreeView(System.Windows.Forms.TreeView ptv, string pstrFileNameFull)
        {
            // Starts at the document element, so the declaration and top-level comments are
            // skipped; since an element's Value is null, the root is labeled with its name. Load
            // errors propagate to the caller.
            var xmlDoc = new XmlDocument();
            xmlDoc.Load(pstrFileNameFull);

            ptv.Nodes.Clear();

            XmlNode rootNode = xmlDoc.DocumentElement;

            string xnName = rootNode.Name == null ? "" : rootNode.Name;
            string xnValue = rootNode.Value == null ? xnName : rootNode.Value;

            TreeNode currentTreeNode = ptv.Nodes.Add(xnName, xnValue);

            AddTreeNodes(rootNode, currentTreeNode);
        }

        /// <summary>
        /// Recursively expands all the XmlNode into the TreeView
        /// </summary>
        /// <param name="currentParentNode">System.Xml.XmlNode</param>
        /// <param name="currentTreeNode">System.Windows.Forms.TreeNode</param>
        private static void AddTreeNodes(XmlNode currentParentNode, TreeNode currentTreeNode)
        {
            // At every level attributes come before child content, each as a red
            // "<Attribute>:name" node with a blue child carrying the value. Text children show
            // their text because their Value is non-null, while element children show their name.
            if (currentParentNode.Attributes != null && currentParentNode.Attributes.Count > 0)
            {
                foreach (XmlAttribute attr in currentParentNode.Attributes)
                {
                    TreeNode newAttrNode = new TreeNode();
                    newAttrNode.Name = attr.Name;
                    newAttrNode.ForeColor = Color.Red;
                    newAttrNode.Text = "<Attribute>:" + attr.Name;
                    currentTreeNode.Nodes.Add(newAttrNode);

                    TreeNode newChildAttrNode = new TreeNode();
                    newChildAttrNode.Name = attr.Name;
                    newChildAttrNode.ForeColor = Color.Blue;
                    newChildAttrNode.Text = attr.Value;
                    newAttrNode.Nodes.Add(newChildAttrNode);
                }
            }

            if (currentParentNode.HasChildNodes)
            {
                foreach (XmlNode childNode in currentParentNode.ChildNodes)
                {
                    string xnName = childNode.Name == null ? "" : childNode.Name;
                    string xnValue = childNode.Value == null ? xnName : childNode.Value;

                    var tNode = currentTreeNode.Nodes.Add(xnName, xnValue);

                    AddTreeNodes(childNode, tNode);
                }
            }
        }

        /// <summary>
        /// Gives the same tree shape as RenderXMLFile, but XmlDocument.Load reads the file itself
        /// and so honors its encoding declaration. The result is fully expanded, and failures show
        /// a message box instead of propagating.
        /// </summary>
        public static void BindTreeView(System.Windows.Forms.TreeView ptv, string pstrFileNameFull)
        {
            try
            {
                // Populate tree view from xml file
                var xmlDoc = new XmlDocument();
                xmlDoc.Load(pstrFileNameFull);

                ptv.Nodes.Clear();
                ptv.Nodes.Add(new TreeNode(xmlDoc.DocumentElement.Name));
                TreeNode tNode = ptv.Nodes[0];
                AddTreeNode(xmlDoc.DocumentElement, tNode);
                ptv.ExpandAll();
            }
            catch (XmlException xe)
            {
                MessageBox.Show(xe.Message);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Same shape as AddNodeWithLeafXml: element names on inner nodes and trimmed OuterXml on
        /// leaves, which is the leaf form that ExportToXml writes back line by line.
        /// </summary>
        private static void AddTreeNode(XmlNode pxNode, TreeNode pTreeNode)
        {
            if (pxNode.HasChildNodes)
            {
                XmlNode xNode;
                TreeNode tNode;
                XmlNodeList xNodeList;
                xNodeList = pxNode.ChildNodes;
                int i;
                for (i = 0; i <= xNodeList.Count - 1; i++)
                {
                    xNode = pxNode.ChildNodes[i];
                    pTreeNode.Nodes.Add(new TreeNode(xNode.Name));
                    tNode = pTreeNode.Nodes[i];
                    AddTreeNode(xNode, tNode);
                }
            }
            else
            {
                pTreeNode.Text = pxNode.OuterXml.Trim();
            }
        }

        /// <summary>
        /// Converts the whole XmlDocument, so the single top node is the document itself, labeled
        /// #document because the switch has no case for it. Its first level holds the declaration,
        /// comments and root element. Expanding that one node expands everything beneath it.
        /// </summary>
        public static void initiatingTree(System.Windows.Forms.TreeView tv, string filepath)
        {
            tv.Nodes.Clear();
            XmlDocument doc = new XmlDocument();
            doc.Load(filepath);
            ConvertXmlNodeToTreeNode(doc, tv.Nodes);
            tv.Nodes[0].ExpandAll();
        }

        /// <summary>
        /// Each node is added under its Name, then relabeled by kind; kinds without a case keep the
        /// Name. Attributes are emitted before child nodes, and because an attribute's value sits
        /// in a text child, each attribute node gets one child showing the value. For &lt;a
        /// id="7"&gt;x&lt;/a&gt; the result is &lt;a&gt; → ATTRIBUTE: id → 7, followed by &lt;a&gt;
        /// → x.
        /// </summary>
        private static void ConvertXmlNodeToTreeNode(XmlNode xmlNode, TreeNodeCollection treeNodes)
        {
            TreeNode newTreeNode = treeNodes.Add(xmlNode.Name);
            switch (xmlNode.NodeType)
            {
                case XmlNodeType.Text:
                case XmlNodeType.CDATA:
                    newTreeNode.Text = xmlNode.Value;
                    break;

                case XmlNodeType.Element:
                    newTreeNode.Text = "<" + xmlNode.Name + ">";
                    break;

                case XmlNodeType.XmlDeclaration:
                case XmlNodeType.ProcessingInstruction:
                    newTreeNode.Text = "<?" + xmlNode.Name + " " + xmlNode.Value + "?>";
                    break;

                case XmlNodeType.Comment:
                    newTreeNode.Text = "<!--" + xmlNode.Value + "-->";
                    break;

                case XmlNodeType.Attribute:
                    newTreeNode.Text = "ATTRIBUTE: " + xmlNode.Name;
                    break;
            }

            if (xmlNode.Attributes != null)
            {
                foreach (XmlNode attribute in xmlNode.Attributes)
                {
                    ConvertXmlNodeToTreeNode(attribute, newTreeNode.Nodes);
                }
            }
            foreach (XmlNode childNode in xmlNode.ChildNodes)
            {
                ConvertXmlNodeToTreeNode(childNode, newTreeNode.Nodes);
            }
        }

        /// <summary>
        /// Labels each inner node with just its start tag, cut from OuterXml after the first
        /// '&gt;': for &lt;b id="1"&gt;hi&lt;/b&gt; the '&gt;' is at index 9 and Remove(10) leaves
        /// &lt;b id="1"&gt;. Leaves, such as text nodes and empty elements, reach the else branch
        /// on the recursive call, which overwrites the label with the full trimmed OuterXml.
        /// </summary>
        private static void AddNodeWithStartTag(XmlNode pxNode, TreeNode pTreeNode)
        {
            XmlNode xNode;
            TreeNode tNode;
            XmlNodeList xNodeList;
            int i = 0;
            string xTxt = "";
            int xPos = 0;
            if (pxNode.HasChildNodes)
            {
                xNodeList = pxNode.ChildNodes;
                for (i = 0; i <= xNodeList.Count - 1; i++)
                {
                    xNode = pxNode.ChildNodes[i];
                    pTreeNode.Nodes.Add(new TreeNode(xNode.Name));
                    tNode = pTreeNode.Nodes[i];

                    xTxt = xNode.OuterXml.Trim();
                    xPos = xTxt.IndexOf(">");
                    if (xPos > -1 && xTxt.Length > (xPos + 1))
                    {
                        xTxt = xTxt.Remove(xPos + 1);
                        tNode.Text = xTxt;
                    }

                    AddNodeWithStartTag(xNode, tNode);
                }
            }
            else
            {
                pTreeNode.Text = pxNode.OuterXml.Trim();
            }
        }

        /// <summary>
        /// Builds the tree in one forward pass with XmlTextReader instead of loading a document.
        /// currentParent tracks the open element, moving down on a start tag and back up through
        /// Parent on each end tag. The top node is labeled with the file name rather than the root
        /// element. Failures are logged, keep what was built so far, and make the method return
        /// false.
        /// </summary>
        public static bool LoadXmlFileInTreeView(System.Windows.Forms.TreeView ptv, string pstrFileNameFull)
        {
            bool isLoaded = true;

            XmlTextReader textReader = null;

            ptv.Nodes.Clear();

            try
            {
                ptv.BeginUpdate();
                textReader = new XmlTextReader(pstrFileNameFull);
                TreeNode currentParent = new TreeNode(Path.GetFileName(pstrFileNameFull));
                ptv.Nodes.Add(currentParent);

                while (textReader.Read())
                {
                    if (textReader.NodeType == XmlNodeType.Element)
                    {
                        // IsEmptyElement must be read before MoveToAttribute repositions the
                        // reader. An empty element such as <x/> produces no EndElement, so it is
                        // added as a leaf without becoming currentParent; otherwise the next end
                        // tag would climb one level too far.
                        bool isEmptyElement = textReader.IsEmptyElement;

                        StringBuilder displayAttribute = new StringBuilder();
                        displayAttribute.Append(textReader.Name);
                        int attributeCount = textReader.AttributeCount;
                        // Attributes are shown inline in the label, so <part id="4" kind="nut">
                        // becomes "part ( id = 4, kind = nut ) ".
                        if (attributeCount > 0)
                        {
                            displayAttribute.Append(" ( ");
                            for (int attr = 0; attr < attributeCount; ++attr)
                            {
                                if (attr != 0)
                                {
                                    displayAttribute.Append(", ");
                                }

                                textReader.MoveToAttribute(attr);
                                displayAttribute.Append(textReader.Name);
                                displayAttribute.Append(" = ");
                                displayAttribute.Append(textReader.Value);
                            }

                            displayAttribute.Append(" ) ");
                        }

                        if (isEmptyElement)
                        {
                            currentParent.Nodes.Add(displayAttribute.ToString());
                        }
                        else
                        {
                            currentParent = currentParent.Nodes.Add(displayAttribute.ToString());
                        }
                    }
                    else if (textReader.NodeType == XmlNodeType.EndElement)
                    {
                        currentParent = currentParent.Parent;
                    }
                    else if (textReader.NodeType != XmlNodeType.XmlDeclaration
                             && textReader.NodeType != XmlNodeType.None
                             && textReader.NodeType == XmlNodeType.Text)
                    {
                        currentParent.Nodes.Add(textReader.Value);
                    }
                }
            }
            catch (Exception ex)
            {
                isLoaded = false;
                SimpleLog.Log(ex);
            }
            finally
            {
                // EndUpdate runs on every path so the control repaints, and the reader is closed
                // to release the file even after an exception.
                ptv.EndUpdate();
                if (textReader != null)
                    textReader.Close();
            }

            // Expansion also runs after a failure, showing the partial tree.
            ptv.ExpandAll();

            return isLoaded;
        }

        /// <summary>
        /// Escapes text for XML content, or for an attribute value when pblnIsAttribute is set.
        /// &amp;, &lt; and &gt; are always escaped; quotes, apostrophes, CR, LF and tab are escaped
        /// only in attribute mode, so a"b stays as is in content but becomes a&amp;quot;b in an
        /// attribute, where a line break becomes &amp;#xA; and survives attribute-value
        /// normalization. Any other character below a space throws, naming its code; the rest are
        /// copied unchanged, and an empty string returns empty.
        /// </summary>
        public static string GetXmlString(string pstrText, bool pblnIsAttribute = false)
        {
            StringBuilder sb = new StringBuilder(pstrText.Length);
            foreach (char chr in pstrText)
            {
                switch (chr)
                {
                    case '<': sb.Append("&lt;"); break;
                    case '>': sb.Append("&gt;"); break;
                    case '&': sb.Append("&amp;"); break;
                    case '"':

                        if (pblnIsAttribute)
                        {
                            sb.Append("&quot;");
                        }
                        else
                        {
                            sb.Append(chr);
                        }

                        break;
                    case '\'':
                        if (pblnIsAttribute)
                        {
                            sb.Append("&apos;");
                        }
                        else
                        {
                            sb.Append(chr);
                        }

                        break;
                    case '\n':
                        if (pblnIsAttribute)
                        {
                            sb.Append("&#xA;");
                        }
                        else
                        {
                            sb.Append("\n");
                        }

                        break;
                    case '\r':
                        if (pblnIsAttribute)
                        {
                            sb.Append("&#xD;");
                        }
                        else
                        {
                            sb.Append("\r");
                        }

                        break;
                    case '\t':
                        if (pblnIsAttribute)
                        {
                            sb.Append("&#x9;");
                        }
                        else
                        {
                            sb.Append("\t");
                        }

                        break;
                    default:
                        if (chr < ' ')
                        {
                            throw new InvalidOperationException("Invalid character in Xml String. Chr " + Convert.ToInt16(chr) + " is illegal.");
                        }
                        else
                        {
                            sb.Append(chr);
                        }

                        break;
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Parses from a read-only FileStream before clearing the tree, so a file that fails to
        /// load leaves the existing nodes, is logged and returns false. On success the labels come
        /// from AddNodeWithStartTag and the tree is fully expanded.
        /// </summary>
        public static bool LoadXmlToTreeview(System.Windows.Forms.TreeView ptv, string pstrFileNameFull)
        {
            bool isLoaded = false;
            try
            {
                XmlDocument doc = new XmlDocument();
                using (FileStream stream = new FileStream(pstrFileNameFull, FileMode.Open, FileAccess.Read))
                {
                    doc.Load(stream);

                    XmlNode root = doc.DocumentElement;
                    ptv.Nodes.Clear();
                    ptv.Nodes.Add(new TreeNode(doc.DocumentElement.Name));
                    TreeNode tNode = ptv.Nodes[0];
                    AddNodeWithStartTag(root, tNode);
                }

                ptv.ExpandAll();
                isLoaded = true;
            }
            catch (Exception ex)
            {
                SimpleLog.Log(ex);
            }
            return isLoaded;
        }

        /// <summary>
        /// Leaves are labeled with InnerText, the text without markup, instead of OuterXml. The try
        /// wraps each recursive call, so an exception in one subtree is logged there and the
        /// caller's loop goes on with the next sibling.
        /// </summary>
        private static void AddNode(XmlNode pxNode, TreeNode pTreeNode)
        {
            XmlNode xNode;
            TreeNode tNode;
            XmlNodeList xNodeList;

            int i = 0;
            try
            {
                if (pxNode.HasChildNodes)
                {
                    xNodeList = pxNode.ChildNodes;

                    for (i = 0; i <= xNodeList.Count - 1; i++)
                    {
                        xNode = pxNode.ChildNodes[i];
                        pTreeNode.Nodes.Add(new TreeNode(xNode.Name));

                        tNode = pTreeNode.Nodes[i];

                        AddNode(xNode, tNode);
                    }
                }
                else
                {
                    pTreeNode.Text = pxNode.InnerText;
                }
            }
            catch (Exception ex)
            {
                SimpleLog.Log(ex);
            }
        }

        /// <summary>
        /// Writes the file through ExportToXml, whose errors are rethrown to here, then rewrites it
        /// without the lines that are empty or contain only whitespace.
        /// </summary>
        public static void SerializeTreeview(System.Windows.Forms.TreeView tv, string pstrFileName)
        {
            ExportToXml(tv, pstrFileName);

            string[] nonEmptyLines = File.ReadAllLines(pstrFileName).Where(s => s.Trim() != string.Empty).ToArray();
            File.WriteAllLines(pstrFileName, nonEmptyLines);
        }

        /// <summary>
        /// Reformats one XML element: the output has no declaration, nested elements are indented
        /// and every attribute goes on its own line. Input must hold a single root element, or
        /// XElement.Parse throws; for &lt;a x="1" y="2"&gt;&lt;b/&gt;&lt;/a&gt;, x and y land on
        /// separate lines and &lt;b /&gt; is indented one level.
        /// </summary>
        public static string PrettyXml(string pstrInput)
        {
            var stringBuilder = new StringBuilder();

            var element = XElement.Parse(pstrInput);

            var settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = true;
            settings.Indent = true;
            settings.NewLineOnAttributes = true;

            using (var xmlWriter = XmlWriter.Create(stringBuilder, settings))
            {
                element.Save(xmlWriter);
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Applies the same formatting after StringTools.ConvertStringArrayToString combines the
        /// lines, whose result must be one well-formed element.
        /// </summary>
        public static string PrettyXml(string[] pstrInput)
        {
            string rawxml = StringTools.ConvertStringArrayToString(pstrInput);

            var stringBuilder = new StringBuilder();

            var element = XElement.Parse(rawxml);

            var settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = true;
            settings.Indent = true;
            settings.NewLineOnAttributes = true;

            using (var xmlWriter = XmlWriter.Create(stringBuilder, settings))
            {
                element.Save(xmlWriter);
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Saves the treeview to an xml file
        /// </summary>
        /// <param name="ptv">TreeView</param>
        /// <param name="pstrFileName">File name</param>
        public static void ExportToXml(System.Windows.Forms.TreeView ptv, string pstrFileName)
        {
            // creates a new file or overwrites an existing file.
            try
            {
                // Append is false, so an existing file is replaced; it is written as UTF-8. Only
                // the children of each top-level tree node are written, never the top-level node
                // itself, and no root element is added. A BindTreeView tree for
                // <a><b>hi</b><c/></a> yields <b>, b's leaf text, </b>, then c's leaf text. Errors
                // are logged and rethrown.
                using (StreamWriter sr = new StreamWriter(pstrFileName, false, System.Text.Encoding.UTF8))
                {
                    sr.WriteLine("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
                    foreach (TreeNode tn in ptv.Nodes)
                    {
                        SaveNode(sr, tn.Nodes);
                    }

                    sr.Close();
                }
            }
            catch (Exception ex)
            {
                SimpleLog.Log(ex);
                throw;
            }
        }

        /// <summary>
        /// Inner nodes write their raw label as the tag name, so they must hold a bare element
        /// name, since spaces or attributes in the label go into the tag as they are. Leaves are
        /// written as their own line after StringTools.StripEmptyLines, which fits trees whose
        /// leaves already hold markup, like those from AddTreeNode.
        /// </summary>
        private static void SaveNode(StreamWriter sr, TreeNodeCollection tnc)
        {
            try
            {
                foreach (TreeNode tn in tnc)
                {
                    string ndText = tn.Text;

                    string nt = StringTools.StripEmptyLines(ndText);

                    if (tn.Nodes.Count > 0)
                    {
                        sr.WriteLine("<" + ndText + ">");
                        SaveNode(sr, tn.Nodes);
                        sr.WriteLine("</" + ndText + ">");
                    }
                    else
                    {
                        sr.WriteLine(nt);
                    }
                }
            }
            catch (Exception ex)
            {
                SimpleLog.Log(ex);
                throw;
            }
        }

        /// <summary>
        /// Stores the tree in a fixed shape that XmlToTreeView reads back: a ROOT element holding
        /// nested TreeViewNode elements, each keeping its node text in a value attribute. Because
        /// the text lives in an attribute value, markup characters in it are escaped on save. Keys,
        /// colors and other node properties are not kept.
        /// </summary>
        public static void TreeViewToXml(System.Windows.Forms.TreeView ptv, string pstrFileNameFull)
        {
            XmlDocument doc = new XmlDocument();
            doc.AppendChild(doc.CreateElement("ROOT"));
            XmlRecursiveExport(doc, doc.DocumentElement, ptv.Nodes);
            doc.Save(pstrFileNameFull);
        }

        /// <summary>
        /// Every child of the document element must be an element with a value attribute, or the
        /// lookup in XmlRecursiveImport throws NullReferenceException. Load errors propagate, and
        /// the tree is cleared only after a successful load.
        /// </summary>
        public static void XmlToTreeView(System.Windows.Forms.TreeView ptv, string pstrFileNameFull)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(pstrFileNameFull);
            ptv.Nodes.Clear();
            XmlRecursiveImport(ptv.Nodes, doc.DocumentElement.ChildNodes);
        }

        /// <summary>
        /// Recursial Node Export
        /// </summary>
        /// <param name="pxDoc">XmlDocument</param>
        /// <param name="pxNode">XmlNode</param>
        /// <param name="pTreeNodeColl">TreeNodeCollection</param>
        /// <returns></returns>
        private static XmlNode XmlRecursiveExport(XmlDocument pxDoc, XmlNode pxNode, TreeNodeCollection pTreeNodeColl)
        {
            // Returns the last element created at this level, or null for an empty collection.
            // Each element is appended to pxNode before recursing, so document order matches tree
            // order.
            XmlNode lastChild = null;

            foreach (TreeNode tn in pTreeNodeColl)
            {
                lastChild = pxDoc.CreateElement("TreeViewNode");
                lastChild.Attributes.Append(pxDoc.CreateAttribute("value"));
                lastChild.Attributes["value"].Value = tn.Text;
                if (pxNode != null)
                {
                    pxNode.AppendChild(lastChild);
                }

                if (tn.Nodes.Count > 0)
                {
                    XmlRecursiveExport(pxDoc, lastChild, tn.Nodes);
                }
            }
            return lastChild;
        }

        /// <summary>
        /// Recursial Node Import
        /// </summary>
        /// <param name="pTreeNodeColl">TreeNodeCollection</param>
        /// <param name="pxNodeList">XmlNodeList</param>
        private static void XmlRecursiveImport(TreeNodeCollection pTreeNodeColl, XmlNodeList pxNodeList)
        {
            TreeNode tn;
            foreach (XmlNode childNode in pxNodeList)
            {
                // The subtree is built on a detached node and attached to the collection in one
                // step once complete.
                tn = new TreeNode(childNode.Attributes["value"].Value);
                if (childNode.ChildNodes.Count > 0)
                {
                    XmlRecursiveImport(tn.Nodes, childNode.ChildNodes);
                }

                pTreeNodeColl.Add(tn);
            }
        }

        /// <summary>
        /// Gets inner text of the specified node
        /// </summary>
        public static string GetNodeInnerText(string pstrFileNameFull, string pstrRootName, string pstrSectionName, string pstrSettingName)
        {
            // Looks up /root/section by XPath and returns, trimmed, the text of the first child
            // element named pstrSettingName in the first match; Settings, Paths and Data read the
            // first <Data> under /Settings/Paths. No matching section returns an empty string
            // silently. A section without that child throws inside the try, which logs, shows a
            // message box and still returns empty. Load sits outside the try, so an unreadable
            // file throws to the caller.
            string settingText = string.Empty;
            string errorMessage = string.Empty;
            XmlDocument XDoc = new XmlDocument();

            XDoc.Load(pstrFileNameFull);
            string sectionPath = "/" + pstrRootName + "/" + pstrSectionName;

            try
            {
                foreach (XmlNode xElem in XDoc.SelectNodes(sectionPath))
                {
                    settingText = xElem[pstrSettingName].InnerText;
                    break;
                }
            }
            catch (Exception ex)
            {
                errorMessage = "Error in critical file: " + Environment.NewLine + pstrFileNameFull;
                SimpleLog.Log(ex);
            }

            if (errorMessage != string.Empty)
            {
                errorMessage = errorMessage + Environment.NewLine + Environment.NewLine + "Restore default files from the /Config/Backup folder";
                MessageBox.Show(errorMessage, "Error", MessageBoxButtons.OK);
            }

            settingText = settingText.Trim();

            return settingText;
        }

        /// <summary>
        /// Does the node have no children
        /// </summary>
        /// <param name="pTreeNode">TreeNode</param>
        /// <returns>Boolean</returns>
        public static bool IsNodeChildless(TreeNode pTreeNode)
        {
            bool isChildless = false;
            if (pTreeNode.Nodes.Count == 0)
            {
                isChildless = true;
            }
            return isChildless;
        }

        /// <summary>
        /// A node not yet added to any tree also has no Parent, so it counts as root here too.
        /// </summary>
        public static bool IsNodeRoot(TreeNode pTreeNode)
        {
            bool isRoot = false;
            if (pTreeNode.Parent == null)
            {
                isRoot = true;
            }
            return isRoot;
        }

        /// <summary>
        /// The relative paths resolve against the current working directory, and the bool result of
        /// CsvToXml is discarded, so a missing source file goes unreported.
        /// </summary>
        public static void ConvertCsvToXml()
        {
            string sourcePath = "Testware\\vendor.csv";
            string destinationPath = "Testware\\vendor.xml";

            DocumentConverter.Instance.CsvToXml(sourcePath, destinationPath);
        }

        #region
        public class DocumentConverter
        {
            /// <summary>
            /// One shared instance, created on first access; the private constructor stops other
            /// code from making more.
            /// </summary>
            public static DocumentConverter Instance
            {
                get
                {
                    if (_documentConverter == null)
                    {
                        _documentConverter = new DocumentConverter();
                    }
                    return _documentConverter;
                }
            }

            /// <summary>
            /// Backing field for Instance, null until first use.
            /// </summary>
            static DocumentConverter _documentConverter = null;
            private DocumentConverter()
            {
            }

            /// <summary>
            /// Turns a CSV file into VendorParts with one Part per data row, naming child elements
            /// after the header line. A missing source returns false at once, and an empty file
            /// makes lines[0] throw. Only Save is inside the try, so errors while building the XML,
            /// such as a header that is not a valid XML name, reach the caller.
            /// </summary>
            public bool CsvToXml(string sourcePath, string destinationPath)
            {
                bool isConverted = false;
                if (!File.Exists(sourcePath))
                {
                    return isConverted;
                }

                List<string> lines = this.LoadCsv(sourcePath);
                // Headers split on every comma, with quotes trimmed and spaces removed, so "Part
                // Number" becomes PartNumber.
                string[] headers = lines[0].Split(',')
                .Select(x => x.Trim('"').Replace(" ", string.Empty))
                .ToArray();

                // The regex splits only on commas followed by an even number of quotes, that is,
                // commas outside quoted fields: 12,"Bolt, M6",3 gives 12, "Bolt, M6" and 3, and
                // trimming the quotes leaves Bolt, M6. Take(headers.Length) drops extra fields so
                // headers[index] stays in range, and a short row just yields fewer children.
                XElement xml = new XElement("VendorParts",
                   lines.Where((line, index) => index > 0)
                        .Select(line => new XElement("Part",
                            System.Text.RegularExpressions.Regex.Split(line, ",(?=(?:[^\"]*\"[^\"]*\")*[^\"]*$)").Take(headers.Length).Select((field, index) => new XElement(headers[index], field.Trim('"')))

                    )));

                try
                {
                    xml.Save(destinationPath);
                    isConverted = true;
                }
                catch (Exception ex)
                {
                    SimpleLog.Log(ex);
                    isConverted = false;
                }

                return isConverted;
            }

            /// <summary>
            /// Strips trailing commas from every line, so a,b,, becomes a,b and trailing empty
            /// fields vanish before splitting. Blank lines are kept, and each becomes a Part with
            /// one empty child.
            /// </summary>
            private List<string> LoadCsv(string sourcePath)
            {
                List<string> lines = File.ReadAllLines(sourcePath).ToList();

                List<string> results = new List<string>();
                foreach (string line in lines)
                {
                    string modLine = line.TrimEnd(',');
                    results.Add(modLine);
                }
                return results;
            }
        }
        #endregion

        #endregion

        /// <summary>
        /// Stores object points as an ObjectPoints root of ObjectPoint elements with ID, Handle,
        /// EntityType, StartPoint and EndPoint children. Points are written with ToString and read
        /// back by readXMLCollection through StringTools.StringToPoint3D, so the two formats must
        /// agree for a round trip.
        /// </summary>
        public class XMLWorkObjectPoints
        {
            /// <summary>
            /// Replaces the file in one unindented pass; closing the writer at the end of the using
            /// block completes the document.
            /// </summary>
            private void writeXMLObjectPoints(string pstrFileNameXML, ObjectPoint[] objectPoints)
            {
                using (XmlWriter writer = XmlWriter.Create(pstrFileNameXML))
                {
                    //Create Object Point Collection element
                    writer.WriteStartDocument();
                    writer.WriteStartElement("ObjectPoints");

                    foreach (ObjectPoint ORpt in objectPoints)
                    {
                        writer.WriteStartElement("ObjectPoint");
                        writer.WriteElementString("ID", ORpt.Id.ToString());
                        writer.WriteElementString("Handle", ORpt.Handle);
                        writer.WriteElementString("EntityType", ORpt.EntityType);
                        writer.WriteElementString("StartPoint", ORpt.StartPoint.ToString());
                        writer.WriteElementString("EndPoint", ORpt.EndPoint.ToString());
                        writer.WriteEndElement();
                    }

                    //Close Object Point Collection element
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                }
            }

            /// <summary>
            /// Adds records to an existing file instead of replacing it. When the file is missing,
            /// an empty indented ObjectPoints document is written and closed first, so the Load
            /// below finds a root. Records go under whatever the document element is, and the whole
            /// document is saved back.
            /// </summary>
            public void writeAppendXMLObjectPoints(string pstrFileNameXML, ObjectPoints objectPoints)
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;
                if (!File.Exists(pstrFileNameXML))
                {
                    XmlWriter writer = XmlWriter.Create(pstrFileNameXML, settings);
                    writer.WriteStartDocument();
                    writer.WriteStartElement("ObjectPoints");
                    writer.WriteEndElement();
                    writer.Close();
                }

                XmlDocument doc = new XmlDocument();
                doc.Load(pstrFileNameXML);

                foreach (ObjectPoint ORpt in objectPoints)
                {
                    XmlElement ORoot = doc.CreateElement("ObjectPoint");

                    XmlElement OID = doc.CreateElement("ID");
                    XmlText OIDtext = doc.CreateTextNode(ORpt.Id.ToString());
                    OID.AppendChild(OIDtext);
                    ORoot.AppendChild(OID);
                    // Repeating this AppendChild after each field only moves ORoot to the end of
                    // the root, where it already is, so each point is added once.
                    doc.DocumentElement.AppendChild(ORoot);

                    XmlElement OHandle = doc.CreateElement("Handle");
                    XmlText OHtext = doc.CreateTextNode(ORpt.Handle);
                    OHandle.AppendChild(OHtext);
                    ORoot.AppendChild(OHandle);
                    doc.DocumentElement.AppendChild(ORoot);

                    XmlElement OentType = doc.CreateElement("EntityType");
                    XmlText OentText = doc.CreateTextNode(ORpt.EntityType);
                    OentType.AppendChild(OentText);
                    ORoot.AppendChild(OentType);
                    doc.DocumentElement.AppendChild(ORoot);

                    XmlElement OstartPoint = doc.CreateElement("StartPoint");
                    XmlText OstartText = doc.CreateTextNode(ORpt.StartPoint.ToString());
                    OstartPoint.AppendChild(OstartText);
                    ORoot.AppendChild(OstartPoint);
                    doc.DocumentElement.AppendChild(ORoot);

                    XmlElement OendPoint = doc.CreateElement("EndPoint");
                    XmlText OendText = doc.CreateTextNode(ORpt.EndPoint.ToString());
                    OendPoint.AppendChild(OendText);
                    ORoot.AppendChild(OendPoint);
                    doc.DocumentElement.AppendChild(ORoot);
                }
                doc.Save(pstrFileNameXML);
            }

            /// <summary>
            /// Echoes start tags, end tags and text to the console, one per line, ignoring
            /// attributes and comments; an empty element prints only its start tag. It then blocks
            /// on Console.ReadLine until a line is entered.
            /// </summary>
            private static void readXML(string pstrFileNameXML)
            {
                using (XmlTextReader reader = new XmlTextReader(pstrFileNameXML))
                {
                    while (reader.Read())
                    {
                        {
                            switch (reader.NodeType)
                            {
                                case XmlNodeType.Element:
                                    Console.Write("<" + reader.Name);
                                    Console.WriteLine(">");
                                    break;

                                case XmlNodeType.Text:
                                    Console.WriteLine(reader.Value);
                                    break;

                                case XmlNodeType.EndElement:
                                    Console.Write("</" + reader.Name);
                                    Console.WriteLine(">");
                                    break;
                            }
                        }
                    }
                }

                Console.ReadLine();
            }

            /// <summary>
            /// The absolute path matches only when the root is ObjectPoints. Each record needs all
            /// five children and an integer ID: a missing child throws NullReferenceException and a
            /// bad ID throws from Convert.ToInt32, ending the whole read. Records come back in
            /// document order.
            /// </summary>
            public static ObjectPoints readXMLCollection(string pstrFileNameXML)
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(pstrFileNameXML);

                XmlNodeList pointRecords = doc.DocumentElement.SelectNodes("/ObjectPoints/ObjectPoint");
                ObjectPoints objectPoints = new ObjectPoints();
                foreach (XmlNode xmlObjectPoint in pointRecords)
                {
                    int id = Convert.ToInt32(xmlObjectPoint["ID"].InnerText);
                    string handle = xmlObjectPoint["Handle"].InnerText;
                    string entityType = xmlObjectPoint["EntityType"].InnerText;
                    var startPoint = StringTools.StringToPoint3D(xmlObjectPoint["StartPoint"].InnerText);
                    var endPoint = StringTools.StringToPoint3D(xmlObjectPoint["EndPoint"].InnerText);

                    var objectPoint = new ObjectPoint(id, handle, entityType, startPoint, endPoint);
                    objectPoints.Add(objectPoint);
                }
                return objectPoints;
            }
        }

        #region
        /// <summary>
        /// Sorts XML in place, ordering attributes and child nodes at every level by name, ignoring
        /// case. It has only static members and is used without an instance.
        /// </summary>
        public abstract class XmlUtils
        {
            public static void SortXml(XmlDocument document)
            {
                // Starting at the document element leaves the declaration and top-level comments
                // where they are.
                SortXml(document.DocumentElement);
            }

            /// <summary>
            /// This node's attributes and children are sorted before the foreach starts, so the
            /// loop walks the already sorted list.
            /// </summary>
            public static void SortXml(XmlNode rootNode)
            {
                SortAttributes(rootNode.Attributes);
                SortElements(rootNode);
                foreach (XmlNode childNode in rootNode.ChildNodes)
                {
                    SortXml(childNode);
                }
            }

            /// <summary>
            /// Bubble sort: each pass moves an attribute before its neighbour when its name is
            /// smaller ignoring case, and passes repeat until one makes no move. Only strictly
            /// smaller names move, so equal names keep their order; for b, A, c the first pass
            /// moves A ahead of b and the second finds nothing to move. A null collection, as
            /// non-element nodes give, is a no-op.
            /// </summary>
            public static void SortAttributes(XmlAttributeCollection attribCol)
            {
                if (null == attribCol)
                {
                    return;
                }

                bool bDone = false;
                while (false == bDone)
                {
                    bDone = true;
                    for (int i = 1; i < attribCol.Count; i++)
                    {
                        if (0 > String.Compare(attribCol[i].Name, attribCol[i - 1].Name, true))
                        {
                            attribCol.InsertBefore(attribCol[i], attribCol[i - 1]);
                            bDone = false;
                        }
                    }
                }
            }

            /// <summary>
            /// Same bubble sort over every child node, not only elements, so text and comment nodes
            /// are placed by names such as #text and #comment. ChildNodes is read live in each
            /// step, so the indexes reflect the moves just made.
            /// </summary>
            public static void SortElements(XmlNode node)
            {
                bool bDone = false;
                while (false == bDone)
                {
                    bDone = true;
                    for (int i = 1; i < node.ChildNodes.Count; i++)
                    {
                        if (0 > String.Compare(node.ChildNodes[i].Name, node.ChildNodes[i - 1].Name, true))
                        {
                            node.InsertBefore(node.ChildNodes[i], node.ChildNodes[i - 1]);
                            bDone = false;
                        }
                    }
                }
            }
        }
        #endregion
    }
}
