// Stand-in for XMLParser XMLParser: parses XML text with System.Xml; Parse() returns the document's root element (its Children are the top entries), null when malformed. In namespace Valbezo.Utils, which both callers (LocManager, CreditsMenu) import.
using System.IO;
using System.Xml;

namespace Valbezo.Utils
{
    public class XMLParser
    {
        private readonly string _xml;

        public XMLParser(string xml)
        {
            _xml = xml;
        }

        // The root element (e.g. <TextData>), whose Children are the elements inside it; null (with an error)
        // when the text is empty or not well-formed XML. Comments, processing instructions and blank text are left out.
        public XMLElement Parse()
        {
            if (string.IsNullOrEmpty(_xml))
            {
                UnityEngine.Debug.LogError("[XMLParser] Nothing to parse.");
                return null;
            }
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Ignore;
            settings.IgnoreComments = true;
            settings.IgnoreProcessingInstructions = true;
            settings.IgnoreWhitespace = true;
            XmlDocument document = new XmlDocument();
            try
            {
                using (XmlReader reader = XmlReader.Create(new StringReader(_xml.TrimStart('\uFEFF')), settings))
                {
                    document.Load(reader);
                }
            }
            catch (XmlException e)
            {
                UnityEngine.Debug.LogError("[XMLParser] Malformed XML: " + e.Message);
                return null;
            }
            return document.DocumentElement == null ? null : ToElement(document.DocumentElement);
        }

        private static XMLElement ToElement(XmlElement source)
        {
            XMLElement element = new XMLElement(source.Name);
            foreach (XmlAttribute attribute in source.Attributes)
            {
                element.Attributes.Add(new XMLAttribute(attribute.Name, attribute.Value));
            }
            foreach (XmlNode child in source.ChildNodes)
            {
                if (child is XmlElement)
                {
                    element.Children.Add(ToElement((XmlElement)child));
                }
                else if ((child is XmlText || child is XmlCDataSection) && child.Value.Trim().Length > 0)
                {
                    element.Children.Add(new XMLText(child.Value));
                }
            }
            return element;
        }
    }
}
