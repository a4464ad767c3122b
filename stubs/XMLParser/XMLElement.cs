// Stand-in for XMLParser XMLElement: an element; value is its tag name, Attributes in file order, Children its elements and non-blank texts in file order.
using System.Collections.Generic;

namespace Valbezo.Utils
{
    public class XMLElement : IXMLNode
    {
        private readonly string _name;
        private readonly List<XMLAttribute> _attributes = new List<XMLAttribute>();
        private readonly List<IXMLNode> _children = new List<IXMLNode>();

        public XMLElement(string name)
        {
            _name = name;
        }

        public string value
        {
            get { return _name; }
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
