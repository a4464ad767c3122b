// Stand-in for XMLParser XMLAttribute: one name="value" attribute of an element, entities decoded.
namespace Valbezo.Utils
{
    public class XMLAttribute
    {
        public string name;
        public string value;

        public XMLAttribute(string name, string value)
        {
            this.name = name;
            this.value = value;
        }
    }
}
