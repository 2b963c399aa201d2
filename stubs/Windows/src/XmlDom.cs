// Stand-in for the WinRT namespace Windows.Data.Xml.Dom (Windows.winmd), which net48 code on Linux cannot reference:
// the XML document members that toast callers use, kept in a System.Xml document.
using System;

namespace Windows.Data.Xml.Dom
{
    public interface IXmlNode
    {
        IXmlNode AppendChild(IXmlNode newChild);
    }

    public class XmlNode : IXmlNode
    {
        internal readonly System.Xml.XmlNode _node;

        internal XmlNode(System.Xml.XmlNode node)
        {
            _node = node;
        }

        public IXmlNode AppendChild(IXmlNode newChild)
        {
            _node.AppendChild(((XmlNode)newChild)._node);
            return newChild;
        }
    }

    public class XmlText : XmlNode
    {
        internal XmlText(System.Xml.XmlText node) : base(node)
        {
        }
    }

    public class XmlNodeList
    {
        private readonly System.Xml.XmlNodeList _list;

        internal XmlNodeList(System.Xml.XmlNodeList list)
        {
            _list = list;
        }

        public IXmlNode this[uint index]
        {
            get { return new XmlNode(_list[(int)index]); }
        }
    }

    public class XmlDocument
    {
        internal readonly System.Xml.XmlDocument _doc = new System.Xml.XmlDocument();

        public XmlNodeList GetElementsByTagName(string tagName)
        {
            return new XmlNodeList(_doc.GetElementsByTagName(tagName));
        }

        public XmlText CreateTextNode(string data)
        {
            return new XmlText(_doc.CreateTextNode(data));
        }
    }
}
