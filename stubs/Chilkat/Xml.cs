// Stand-in for Chilkat's Xml class: a small element tree. Tag names keep their prefixes as written
// (xades:, ds:) with no namespace look-up, so a tree can be built before its prefixes are declared.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Xml;

namespace Chilkat
{
    public class Xml
    {
        private readonly List<KeyValuePair<string, string>> attributes = new List<KeyValuePair<string, string>>();
        // Child elements (Xml) and texts (string), in document order.
        private readonly List<object> children = new List<object>();

        public string Tag { get; set; } = "";

        public bool AddAttribute(string name, string value)
        {
            attributes.Add(new KeyValuePair<string, string>(name, value));
            return true;
        }

        /// <summary>
        /// tagPath names children below this element, as "a|b|c".
        /// </summary>
        public bool UpdateAttrAt(string tagPath, bool autoCreate, string attrName, string attrValue)
        {
            Xml node = Child(tagPath, autoCreate);
            if (node == null)
            {
                return false;
            }
            int index = node.attributes.FindIndex(a => a.Key == attrName);
            var attribute = new KeyValuePair<string, string>(attrName, attrValue);
            if (index < 0)
            {
                node.attributes.Add(attribute);
            }
            else
            {
                node.attributes[index] = attribute;
            }
            return true;
        }

        public void UpdateChildContent(string tagPath, string value)
        {
            Xml node = Child(tagPath, true);
            node.children.Clear();
            node.children.Add(value);
        }

        private Xml Child(string tagPath, bool autoCreate)
        {
            Xml node = this;
            foreach (string tag in tagPath.Split('|'))
            {
                Xml next = node.children.OfType<Xml>().FirstOrDefault(c => c.Tag == tag);
                if (next == null)
                {
                    if (!autoCreate)
                    {
                        return null;
                    }
                    next = new Xml { Tag = tag };
                    node.children.Add(next);
                }
                node = next;
            }
            return node;
        }

        /// <summary>
        /// The text starts directly with the element, with no XML declaration; Chilkat's GetXml
        /// emits one by default, since its EmitXmlDecl is true unless changed.
        /// </summary>
        public string GetXml()
        {
            var text = new System.Text.StringBuilder();
            Write(text);
            return text.ToString();
        }

        public bool GetXmlSb(StringBuilder sb)
        {
            sb.Text = GetXml();
            return true;
        }

        private void Write(System.Text.StringBuilder text)
        {
            text.Append('<').Append(Tag);
            foreach (var attribute in attributes)
            {
                text.Append(' ').Append(attribute.Key).Append("=\"").Append(SecurityElement.Escape(attribute.Value)).Append('"');
            }
            text.Append('>');
            foreach (object child in children)
            {
                if (child is Xml element)
                {
                    element.Write(text);
                }
                else
                {
                    text.Append(SecurityElement.Escape((string)child));
                }
            }
            text.Append("</").Append(Tag).Append('>');
        }

        /// <summary>
        /// This element becomes the file's root element; white space between elements is kept.
        /// </summary>
        public bool LoadXmlFile(string path)
        {
            try
            {
                using (var reader = new XmlTextReader(path) { Namespaces = false })
                {
                    reader.MoveToContent();
                    Load(reader);
                }
                return true;
            }
            catch (Exception e) when (e is IOException || e is XmlException || e is UnauthorizedAccessException)
            {
                return false;
            }
        }

        private void Load(XmlReader reader)
        {
            Tag = reader.Name;
            attributes.Clear();
            children.Clear();
            bool empty = reader.IsEmptyElement;
            while (reader.MoveToNextAttribute())
            {
                attributes.Add(new KeyValuePair<string, string>(reader.Name, reader.Value));
            }
            while (!empty && reader.Read() && reader.NodeType != XmlNodeType.EndElement)
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    var child = new Xml();
                    child.Load(reader);
                    children.Add(child);
                }
                else if (reader.NodeType != XmlNodeType.Comment && reader.NodeType != XmlNodeType.ProcessingInstruction)
                {
                    children.Add(reader.Value);
                }
            }
        }
    }
}
