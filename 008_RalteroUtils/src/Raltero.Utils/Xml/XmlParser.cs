using System.IO;
using System.Text;
using System.Xml;

namespace Raltero.Utils.Xml
{
    /// <summary>
    /// Reads XML text into <see cref="XmlNode"/> trees.
    /// </summary>
    public static class XmlParser
    {
        public static XmlDocumentNode ParseFile(string filePath)
        {
            Validation.CheckString(filePath, "filePath");
            using (XmlReader reader = XmlReader.Create(filePath, new XmlReaderSettings { IgnoreComments = true, DtdProcessing = DtdProcessing.Ignore }))
            {
                reader.MoveToContent();
                return new XmlDocumentNode(ReadElement(reader));
            }
        }

        private static XmlNode ReadElement(XmlReader reader)
        {
            var node = new XmlNode(reader.Name, string.Empty);
            if (reader.MoveToFirstAttribute())
            {
                do
                {
                    node.AddAttribute(reader.Name, reader.Value);
                }
                while (reader.MoveToNextAttribute());
                reader.MoveToElement();
            }

            if (reader.IsEmptyElement)
            {
                return node;
            }

            var text = new StringBuilder();
            while (reader.Read() && reader.NodeType != XmlNodeType.EndElement)
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        node.AddChild(ReadElement(reader));
                        break;
                    case XmlNodeType.Text:
                    case XmlNodeType.CDATA:
                        text.Append(reader.Value);
                        break;
                }
            }

            node.Value = text.ToString();
            return node;
        }
    }
}
