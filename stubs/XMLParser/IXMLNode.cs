// Stand-in for XMLParser IXMLNode: a node of a parsed XML text; value is an element's tag name or a text node's text.
using System.Collections.Generic;

namespace Valbezo.Utils
{
    public interface IXMLNode
    {
        string value { get; }

        List<XMLAttribute> Attributes { get; }

        List<IXMLNode> Children { get; }
    }
}
