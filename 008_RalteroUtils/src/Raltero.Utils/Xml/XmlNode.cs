using System;
using System.Collections.Generic;
using System.Globalization;

namespace Raltero.Utils.Xml
{
    /// <summary>
    /// An element of an XML document: name, text value, attributes and child elements.
    /// </summary>
    public class XmlNode
    {
        private readonly List<XmlAttribute> attributes = new List<XmlAttribute>();
        private readonly List<XmlNode> children = new List<XmlNode>();

        public XmlNode(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public XmlNode(string name, Dictionary<string, object> attributes)
            : this(name, string.Empty)
        {
            foreach (var attribute in attributes)
            {
                AddAttribute(attribute.Key, attribute.Value);
            }
        }

        public string Name { get; private set; }

        public string Value { get; set; }

        public bool HasChildren
        {
            get { return children.Count > 0; }
        }

        /// <summary>
        /// Gets the first child element of the given name, or with "@name" the attribute; null when absent.
        /// </summary>
        public XmlNode this[string name]
        {
            get
            {
                if (name.StartsWith("@", StringComparison.Ordinal))
                {
                    return GetAttribute(name.Substring(1));
                }

                return children.Find(child => child.Name == name);
            }
        }

        public void AddAttribute(string name, object value)
        {
            attributes.RemoveAll(attribute => attribute.Name == name);
            attributes.Add(new XmlAttribute(name, Convert.ToString(value, CultureInfo.InvariantCulture)));
        }

        public void AddChild(XmlNode child)
        {
            children.Add(child);
        }

        public IEnumerable<XmlNode> GetChildren(string name)
        {
            return children.FindAll(child => child.Name == name);
        }

        public XmlAttribute GetAttribute(string name)
        {
            return attributes.Find(attribute => attribute.Name == name);
        }

        public bool? GetValueAsBool()
        {
            bool value;
            return bool.TryParse(Value, out value) ? value : (bool?)null;
        }

        public string GetAttributeAsString(string name)
        {
            return GetAttributeAsString(name, null);
        }

        public string GetAttributeAsString(string name, string defaultValue)
        {
            XmlAttribute attribute = GetAttribute(name);
            return attribute != null ? attribute.Value : defaultValue;
        }

        public int? GetAttributeAsInt32(string name)
        {
            int value;
            return int.TryParse(GetAttributeAsString(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : (int?)null;
        }

        public int GetAttributeAsInt32(string name, int defaultValue)
        {
            return GetAttributeAsInt32(name) ?? defaultValue;
        }

        public ulong GetAttributeAsUInt64(string name, ulong defaultValue)
        {
            ulong value;
            return ulong.TryParse(GetAttributeAsString(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        public float? GetAttributeAsFloat(string name)
        {
            float value;
            return float.TryParse(GetAttributeAsString(name), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : (float?)null;
        }

        public bool GetAttributeAsBool(string name, bool defaultValue)
        {
            bool value;
            return bool.TryParse(GetAttributeAsString(name), out value) ? value : defaultValue;
        }

        public Version GetAttributeAsVersion(string name, Version defaultValue)
        {
            Version value;
            return Version.TryParse(GetAttributeAsString(name), out value) ? value : defaultValue;
        }

        public DateTime GetAttributeAsDateTime(string name, DateTime defaultValue)
        {
            DateTime value;
            return DateTime.TryParse(GetAttributeAsString(name), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out value) ? value : defaultValue;
        }

        public T GetAttributeAsEnum<T>(string name)
        {
            return GetAttributeAsEnum(name, default(T));
        }

        /// <summary>
        /// Gets the attribute as a member of the enum T (or of T's underlying enum when T is nullable).
        /// </summary>
        public T GetAttributeAsEnum<T>(string name, T defaultValue)
        {
            string text = GetAttributeAsString(name);
            Type enumType = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            object value;
            if (text != null && Enum.TryParse(enumType, text, true, out value))
            {
                return (T)value;
            }

            return defaultValue;
        }
    }

    /// <summary>
    /// An attribute of an XML element.
    /// </summary>
    public class XmlAttribute : XmlNode
    {
        public XmlAttribute(string name, string value)
            : base(name, value)
        {
        }
    }

    /// <summary>
    /// A parsed XML document; <see cref="RootNode"/> is its document element.
    /// </summary>
    public class XmlDocumentNode : XmlNode
    {
        public XmlDocumentNode(XmlNode rootNode)
            : base("#document", string.Empty)
        {
            RootNode = rootNode;
            AddChild(rootNode);
        }

        public XmlNode RootNode { get; private set; }
    }
}
