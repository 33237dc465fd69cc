/*
 * A device profile that names the quality level to use. It carries the matching criteria of
 * RalteroProfileBase plus a level id that must be non-empty.
 */
using Raltero.Api;
using Raltero.Utils;
using Raltero.Utils.Xml;

namespace Raltero.Core.Extensions
{
    public class QualityTarget : RalteroProfileBase
    {
        public QualityTarget(
            string qualityLevelId,
            MobilePlatform platform,
            string model,
            string device,
            MobileResolution? resolution,
            int? aspectRatio,
            VersionExpression platformVersion)
            : base(platform, model, device, resolution, aspectRatio, platformVersion)
        {
            Validation.CheckString(qualityLevelId, "qualityLevelId");

            QualityLevelId = qualityLevelId;
        }

        /// <summary>
        /// Copies the matching criteria from an already deserialized profile; FromXml uses this
        /// overload.
        /// </summary>
        public QualityTarget(string qualityLevelId, RalteroProfileBase other)
            : base(other)
        {
            Validation.CheckString(qualityLevelId, "qualityLevelId");

            QualityLevelId = qualityLevelId;
        }

        public string QualityLevelId
        {
            get;
            private set;
        }

        public static QualityTarget FromXml(XmlNode targetNode)
        {
            Validation.CheckNotNull(targetNode, "targetNode");

            // The criteria come from the same node as the "qualityLevel" attribute; if that
            // attribute fails CheckString, construction fails.
            var profile = RalteroProfileBase.Deserialize(targetNode);

            return new QualityTarget(
                targetNode.GetAttributeAsString("qualityLevel"),
                profile);
        }
    }
}
