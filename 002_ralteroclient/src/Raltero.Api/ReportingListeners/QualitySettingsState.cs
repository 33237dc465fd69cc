using Raltero.Utils;

namespace Raltero.Api
{
    /// <summary>
    /// Represents the state of the client systems quality settings
    /// </summary>
    public class QualitySettingsState
    {
        #region Constructors

        /// <summary>
        /// Main constructor
        /// </summary>
        /// <param name="qualityLevel">The quality index</param> 
        /// <param name="qualityLevelName">The quality name</param>
        /// <param name="qualityLevelRank">An amount between 0-1 representing DisplayQualityLevel/DisplayQualityOptions.lengnth.</param>
        /// <param name="antiAliasing">The anti-aliasing method being employed</param>
        /// <param name="shaderLevel"> The shader quality level being employed</param>
        /// <param name="targetFrameRate"> The target frame rate </param>
        public QualitySettingsState(int qualityLevel, string qualityLevelName,
                                    float? qualityLevelRank, AntiAliasingFilter? antiAliasing,
                                    int? shaderLevel, int? targetFrameRate)
        {
            QualityLevel = Validation.CheckNotNegative(qualityLevel,"qualityLevel");
            QualityRank = Validation.CheckNormalized(qualityLevelRank,"qualityLevelRank");
            ShaderLevel = Validation.CheckNotNegative(shaderLevel, "shaderLevel");
            QualityLevelName = qualityLevelName;
            AntiAliasing = antiAliasing;
            TargetFrameRate = targetFrameRate;
        }

        /// <summary>
        /// Constructor for Custom settings
        /// </summary>
        /// <param name="qualityLevelName">The quality name</param>
        /// <param name="antiAliasing">The anti-aliasing method being employed</param>
        /// <param name="shaderLevel"> The shader quality level being employed</param>
        public QualitySettingsState(string qualityLevelName, AntiAliasingFilter? antiAliasing,
                                     int? shaderLevel)
        {
            QualityLevelName = Validation.CheckString(qualityLevelName, "qualityLevelName");
            AntiAliasing = antiAliasing;
            ShaderLevel = shaderLevel;
        }

        /// <summary>
        /// Constructor for C3 settings
        /// </summary>
        /// <param name="qualityLevelRank">An amount between 0-1 representing DisplayQualityLevel/DisplayQualityOptions.lengnth.</param>
        /// <param name="antiAliasing">The anti-aliasing method being employed</param>
        /// <param name="shaderLevel"> The shader quality level being employed</param>
        public QualitySettingsState(float qualityLevelRank, AntiAliasingFilter? antiAliasing,
                                     int? shaderLevel)
        {
            QualityRank = Validation.CheckNormalized(qualityLevelRank, "qualityLevelRank");
            AntiAliasing = antiAliasing;
            ShaderLevel = shaderLevel;
        }

        /// <summary>
        /// Main constructor
        /// </summary>
        /// <param name="qualityLevelName">The quality name</param>
        /// <param name="qualityLevelRank">An amount between 0-1 representing DisplayQualityLevel/DisplayQualityOptions.lengnth.</param>
        /// <param name="antiAliasing">The anti-aliasing method being employed</param>
        /// <param name="shaderLevel"> The shader quality level being employed</param>
        /// <param name="targetFrameRate"> The target frame rate </param>
        public QualitySettingsState(string qualityLevelName, float? qualityLevelRank, AntiAliasingFilter? antiAliasing,
                                    int? shaderLevel, int? targetFrameRate)
        {
            QualityLevelName = Validation.CheckNotEmpty(qualityLevelName, "qualityLevelName");
            QualityRank = Validation.CheckNormalized(qualityLevelRank, "qualityLevelRank");
            AntiAliasing = antiAliasing;
            ShaderLevel = shaderLevel;
            TargetFrameRate = targetFrameRate;
        }
        #endregion

        /// <summary>
        /// The quality level of the settings
        /// </summary>
        public int? QualityLevel {get; private set;}

        /// <summary>
        /// A number for comparison of quality settings
        /// </summary>
        public float? QualityRank { get; private set; }

        /// <summary>
        /// A string for the quality level of the settings
        /// </summary>
        public string QualityLevelName {get; private set;}

        /// <summary>
        /// The anti-aliasing setting of the displayed quality
        /// </summary>
        public AntiAliasingFilter? AntiAliasing {get; private set;}

        /// <summary>
        /// The shader model level being used
        /// </summary>
        public int? ShaderLevel {get; private set;}
        
        /// <summary>
        /// The Target frameRate of the settings. 
        /// </summary>
        public int? TargetFrameRate {get; private set;}
    }
}
