namespace Raltero.Utils.Xml
{
    /// <summary>
    /// Extends IExtensionSupport with deserialization capabilities.
    /// </summary>
    public interface IXmlExtensionSupport : IExtensionSupport
    {
        /// <summary>
        /// Deserializes an Xml node into a type of T.
        /// </summary>
        T DeserializeExtension<T>(XmlNode extNode) where T : class;
    }
}
