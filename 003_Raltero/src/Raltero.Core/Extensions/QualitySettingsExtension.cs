/*
 * Parses quality levels and device-targeted level choices from an extension XML node and merges
 * them into one QualitySettingsState for a device. Levels are stored by id and targets in document
 * order. SelectQualitySettings lets RalteroProfileBase.ApplyProfiles call back for the targets it
 * picks. Each callback overlays the non-null fields of the referenced level onto a shared builder,
 * so a later application overrides an earlier one field by field.
 */
using System;
using System.Collections.Generic;

using Raltero.Api;
using Raltero.Utils;
using Raltero.Utils.Xml;

namespace Raltero.Core.Extensions
{
    [Preserve]
    public class QualitySettingsExtension
    {
        private Dictionary<string, QualityLevel> qualityLevels;
        private List<RalteroProfileBase> qualityTargets;

        protected QualitySettingsExtension()
        {
            qualityLevels = new Dictionary<string, QualityLevel>();
            qualityTargets = new List<RalteroProfileBase>();
        }

        [Preserve]
        protected QualitySettingsExtension(XmlNode extNode)
            : this()
        {
            Validation.CheckNotNull(extNode, "extNode");

            foreach (var levelsNode in extNode.GetChildren("QualityLevels"))
            {
                foreach (var levelNode in levelsNode.GetChildren("QualityLevel"))
                {
                    QualityLevel qualityLevel = QualityLevel.FromXml(levelNode);

                    // Dictionary.Add throws ArgumentException if two levels share the same id.
                    qualityLevels.Add(qualityLevel.Id, qualityLevel);
                }
            }

            foreach (var targetsNode in extNode.GetChildren("QualityTargets"))
            {
                foreach (var targetNode in targetsNode.GetChildren("QualityTarget"))
                {
                    var qualityTarget = QualityTarget.FromXml(targetNode);

                    qualityTargets.Add(qualityTarget);
                }
            }
        }

        public static QualitySettingsExtension FromXml(XmlNode extNode)
        {
            return new QualitySettingsExtension(extNode);
        }

        public QualitySettingsState SelectQualitySettings(RalteroDeviceInfo ralteroDeviceInfo)
        {
            var stateBuilder = new QualityStateBuilder();

            RalteroProfileBase.ApplyProfiles(qualityTargets, (profile) =>
                {
                    QualityTarget qualityTarget = (profile as QualityTarget);
                    // The id is only resolved here, at selection time; a target naming an unknown
                    // level throws KeyNotFoundException from the indexer.
                    QualityLevel qualityLevel = qualityLevels[qualityTarget.QualityLevelId];

                    // The builder is a struct held by the lambda's captured local, so it is passed
                    // by ref to keep each level's changes.
                    ApplyLevel(qualityLevel, ref stateBuilder);
                }, ralteroDeviceInfo);

            // Any field that no applied level set stays null in the result.
            return new QualitySettingsState(stateBuilder.QualityLevelName, stateBuilder.Rank, stateBuilder.AntiAliasing, stateBuilder.ShaderLevel, stateBuilder.TargetFrameRate);
        }

        /// <summary>
        /// Only non-null fields overwrite the builder. For example, level A with shader 3 and frame
        /// rate 30, followed by level B with frame rate 60, gives shader 3 and frame rate 60.
        /// </summary>
        private void ApplyLevel(QualityLevel level, ref QualityStateBuilder stateBuilder)
        {
            if (level.AntiAliasing.HasValue)
                stateBuilder.AntiAliasing = level.AntiAliasing;

            if (level.ShaderLevel != null)
                stateBuilder.ShaderLevel = level.ShaderLevel;

            if (level.QualityRank != null)
                stateBuilder.Rank = level.QualityRank;

            if (level.QualityLevelName != null)
                stateBuilder.QualityLevelName = level.QualityLevelName;

            if (level.TargetFrameRate != null)
                stateBuilder.TargetFrameRate = level.TargetFrameRate;
        }
    }

    /// <summary>
    /// A mutable value type that collects the merged settings; it must be passed by ref for changes
    /// to stick.
    /// </summary>
    struct QualityStateBuilder
    {
        public Nullable<float> Rank { get; set; }

        public Nullable<AntiAliasingFilter> AntiAliasing { get; set; }

        public Nullable<int> ShaderLevel { get; set; }

        public string QualityLevelName { get; set; }

        public Nullable<int> TargetFrameRate { get; set; }
    }
}
