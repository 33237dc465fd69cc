using System.Collections.Generic;

namespace Raltero.Api
{
    /// <summary>
    /// This interface provides access to quality settings.
    /// </summary>
    public interface IQualitySettingsService
    {
        /// <summary>
        /// List of available quality settings.
        /// </summary>
        IEnumerable<string> QualityLevels { get; }
        
        /// <summary>
        /// Gets and sets the name of the current quality level.
        /// </summary>
        string CurrentQualityLevelName { get; set; }
        
        /// <summary>
        /// Gets and sets the current quality level index
        /// </summary>
        int CurrentQualityLevel { get; set; }
        
        /// <summary>
        /// Gets and sets the current quality rank, between 0.0f and 1.0f. 
        /// </summary>
        float CurrentQualityRank { get; set; }
        
        /// <summary>
        /// Gets and sets the current antialiasing level.
        /// </summary>
        AntiAliasingFilter AntiAliasing { get; set; }

        /// <summary>
        /// Gets the default quality settings state for the device.
        /// </summary>
        QualitySettingsState DefaultQualitySettings { get; }

        /// <summary>
        /// Gets the quality setting that corresponds to the given rank.
        /// </summary>
        /// <param name="rank">Number between 0.0f and 1.0f</param>
        /// <returns>A valid quality level</returns>
        int GetQualityLevel(float rank);

        /// <summary>
        /// Gets the name of the quality setting that corresponds to the given rank.
        /// </summary>
        /// <param name="rank">Number between 0.0f and 1.0f</param>
        /// <returns>The string name of the setting</returns>
        string GetQualityLevelName(float rank);

        /// <summary>
        /// Gets the quality rank that corresponds to the given quality setting.
        /// </summary>
        /// <param name="level">Name of the quality level</param>
        /// <returns>Number between 0.0f and 1.0f</returns>
        float GetQualityRank(string level);

        /// <summary>
        /// Determines whether a quality setting exists by name.
        /// </summary>
        /// <param name="qualityLevel">Name of the quality level</param>
        /// <returns>True if the setting exists, false otherwise</returns>
        bool HasQualityLevel(string qualityLevel);

        /// <summary>
        /// Gets the quality setting state.
        /// </summary>
        /// <returns>Quality settings state</returns>
        QualitySettingsState GetQualityState();

        /// <summary>
        /// Sets the quality setting state.
        /// </summary>
        /// <param name="state">Quality settings state to use</param>  
        /// <returns>Quality settings state that was actually used</returns>
        QualitySettingsState SetQualityState(QualitySettingsState state);
    }
}
