namespace Raltero.SideLoading
{
    using System;
    using Raltero.Utils.Xml;

    /// <summary>
    /// Somewhat distinguishes itself from a ContentDependency by adding a parse from content node capability by extending 
    /// XMLParseable
    /// </summary>
    public class RalteroAsset : ContentDependency
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RalteroAsset"/> class
        /// </summary>
        /// <param name="name">Name of this dependency</param>
        /// <param name="description">content description of this dependency</param>
        /// <param name="fileType">content type of this dependency</param>
        /// <param name="required">a boolean indicating whether this dependency is requried for the game to operate</param>
        /// <param name="contentPath">the URL of where to find this dependency</param>
        /// <param name="targetPath">the path where, if the file isn't already at that location, it should be transferred to if it's not already there</param>
        /// <param name="md5Hash">the md5Hash of the dependency.  This is used as a way to verify that the version of the dependency available matches the versio referenced in this data</param>
        /// <param name="size">the size of the dependency in order to determine whwne the dependency has entirely been downloaded</param>
        /// <param name="activeVersion">version currently active for this content</param>
        /// <param name="minimumVersion">minimum support version for a given content</param>
        /// <param name="startDate">the start date this game is active</param>
        /// <param name="endDate">the end date this dependency is active</param>
        public RalteroAsset(string name, string description, string fileType, bool required, string contentPath, string targetPath, string md5Hash, ulong size, Version activeVersion, Version minimumVersion, DateTime startDate, DateTime endDate)
        : base(name, description, fileType, required, contentPath, targetPath, md5Hash, size, activeVersion, minimumVersion, startDate, endDate)
        {
        }

        /// <summary>
        /// Creates a ContentDependency instance from an XML Node
        /// </summary>
        /// <param name="assetNode">subregion XML content</param>
        /// <returns>An instance of ContentDependency filled in by the XML subtree</returns>
        public static new object FromXml(XmlNode assetNode)
        {
            return new RalteroAsset(
                assetNode.GetAttributeAsString("name"),
                assetNode.GetAttributeAsString("description"),
                assetNode.GetAttributeAsString("type"),
                assetNode.GetAttributeAsBool("required", true),
                assetNode.GetAttributeAsString("url"),
                assetNode.GetAttributeAsString("targetName"),
                assetNode.GetAttributeAsString("md5Hash"),
                assetNode.GetAttributeAsUInt64("fileSize", 0),
                assetNode.GetAttributeAsVersion("activeVersion", null),
                assetNode.GetAttributeAsVersion("minVersion", null),
                assetNode.GetAttributeAsDateTime("startDate", DateTime.MinValue),
                assetNode.GetAttributeAsDateTime("endDate", DateTime.MaxValue));
        }
    }
}
