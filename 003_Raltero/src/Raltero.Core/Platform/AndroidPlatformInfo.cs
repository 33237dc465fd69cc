using System.Collections.Generic;
using Raltero.Api;
using Raltero.Utils;

namespace Raltero.Core.Platform
{
    /// <summary>
    /// Android platform info.
    /// </summary>
    public class AndroidPlatformInfo : AbstractPlatformInfo
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Raltero.Core.Platform.AndroidPlatformInfo"/> class.
        /// </summary>
        /// <param name="systemInfo">System info.</param>
        private AndroidPlatformInfo(Dictionary<string, object> systemInfo)
            : base(MobilePlatform.Android, systemInfo)
        {            
        }

        /// <summary>
        /// Creates the platform information.
        /// </summary>
        /// <returns>The platform information.</returns>
        public static IPlatformInfo CreatePlatformInfo(Dictionary<string, object> systemInfo)
        {
            Validation.CheckNotNull(systemInfo, "systemInfo");

            var model = systemInfo[PlatformInfoKey_Model] as string;

            // Setting the device type based on the model
            systemInfo[PlatformInfoKey_DeviceType] = ((model == "tablet") ? SimpleDeviceType.Tablet : SimpleDeviceType.Phone);

            return new AndroidPlatformInfo(systemInfo);
        }
    }
}
