// Stand-in for XMLParser's text node: the text (or CDATA) inside an element; value is the text, no attributes or children.
using System.Collections.Generic;

namespace Valbezo.Utils
{
    public class XMLText : IXMLNode
    {
        private readonly string _text;
        private readonly List<XMLAttribute> _attributes = new List<XMLAttribute>();
        private readonly List<IXMLNode> _children = new List<IXMLNode>();

        public XMLText(string text)
        {
            _text = text;
        }

        public string value
        {
            get { return _text; }
        }

        public List<XMLAttribute> Attributes
        {
            get { return _attributes; }
        }

        public List<IXMLNode> Children
        {
            get { return _children; }
        }
    }
}
