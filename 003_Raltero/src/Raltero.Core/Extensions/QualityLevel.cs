/*
 * A named bundle of quality settings read from a QualityLevel XML element. It adds a required id
 * to the base QualitySettingsState so that quality targets can refer to the level by that id.
 */
using Raltero.Api;
using Raltero.Utils;
using Raltero.Utils.Xml;

namespace Raltero.Core.Extensions
{
    public class QualityLevel : QualitySettingsState
    {
        public QualityLevel(string id,
                            string qualityLevelName,
                            float? qualityLevelRank,
                            AntiAliasingFilter? antiAliasing,
                            int? shaderLevel,
                            int? targetFrameRate)
            : base(qualityLevelName, qualityLevelRank, antiAliasing, shaderLevel, targetFrameRate)
        {
            // CheckString validates the id; FromXml passes the raw "id" attribute here.
            Validation.CheckString(id, "id");

            Id = id;
        }

        public string Id
        {
            get;
            private set;
        }

        public static QualityLevel FromXml(XmlNode levelNode)
        {
            Validation.CheckNotNull(levelNode, "levelNode");

            var id = levelNode.GetAttributeAsString("id");
            var levelName = levelNode.GetAttributeAsString("level");
            // The attributes are read as nullable values; a missing one stays null, so this level
            // leaves that setting unchanged when it is applied.
            var rank = levelNode.GetAttributeAsFloat("rank");
            var aliasingFilter = levelNode.GetAttributeAsInt32("antiAliasing");
            var shaderLevel = levelNode.GetAttributeAsInt32("shaderLevel");
            var frameRate = levelNode.GetAttributeAsInt32("targetFrameRate");

            // The raw integer is cast straight to the enum, so antiAliasing="4" becomes
            // (AntiAliasingFilter)4.
            var antiAliasing = aliasingFilter != null ? (AntiAliasingFilter?)aliasingFilter : null;

            return new QualityLevel(id, levelName, rank, antiAliasing, shaderLevel, frameRate);
        }
    }
}
