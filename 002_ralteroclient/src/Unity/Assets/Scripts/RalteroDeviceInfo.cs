namespace Raltero.Api
{
    using Raltero.Utils;
    using System;
    
    /// <summary>
    /// Provides access to device rendering information during runtime.
    /// </summary>
    public class RalteroDeviceInfo
    {
        /// <summary>
        /// Known standard aspect ratios.
        /// </summary>
        private static readonly int[] standardAspectRatios = { 125, 133, 150, 166, 177 };

        /// <summary>
        /// Initializes a new instance of the <see cref="RalteroDeviceInfo"/> class.
        /// </summary>
        /// <param name="platform">
        /// The host device platform.
        /// </param>
        /// <param name="platformVersion">
        /// The host platform version.
        /// </param>
        /// <param name="model">
        /// The device model name.
        /// </param>
        /// <param name="device">
        /// The global device name (e.g. iphone ipad, android, windows).
        /// </param>
        /// <param name="screenWidth">
        /// The screen width in pixels.
        /// </param>
        /// <param name="screenHeight">
        /// The screen height in pixels.
        /// </param>
        public RalteroDeviceInfo(
            MobilePlatform platform,
            Version platformVersion,
            string model,
            string device,
            int screenWidth,
            int screenHeight)
        {
            Validation.CheckNotNull(platformVersion, "platformVersion");
            Validation.CheckString(model, "model");
            Validation.CheckString(device, "device");
            Validation.CheckPositive(screenWidth, "screenWidth");
            Validation.CheckPositive(screenHeight, "screenHeight");

            this.Platform = platform;
            this.PlatformVersion = platformVersion;
            this.Model = model;
            this.Device = device;

            // Always report the screen width and height based on landscape as a base mode
            if (screenHeight > screenWidth)
            {
                // Device is rendering in portrait, swap the screen width and height
                this.ScreenWidth = screenHeight;
                this.ScreenHeight = screenWidth;
            }
            else
            {
                // Device is rendering in landscape, keep the screen width and height
                this.ScreenWidth = screenWidth;
                this.ScreenHeight = screenHeight;
            }

            this.EffectiveAspectRatio = (int)(this.ScreenWidth / (float)this.ScreenHeight * 100);
            this.AspectRatio = this.SetAspectRatio(this.EffectiveAspectRatio);

            // Set resolution
            if (this.ScreenWidth >= 1920)
            {
                this.Resolution = MobileResolution.High;
            }
            else if (this.ScreenWidth >= 960)
            {
                this.Resolution = MobileResolution.Standard;
            }
            else
            {
                this.Resolution = MobileResolution.Low;
            }
        }

        /// <summary>
        /// Gets the platform for this device.
        /// </summary>
        public MobilePlatform Platform { get; private set; }

        /// <summary>
        /// Gets the platform version for this device.
        /// </summary>
        public Version PlatformVersion { get; private set; }

        /// <summary>
        /// Gets the model name for this device.
        /// </summary>
        public string Model { get; private set; }

        /// <summary>
        /// Gets the device type for this device.
        /// </summary>
        public string Device { get; private set; }

        /// <summary>
        /// Gets the width in pixels for this device.
        /// </summary>
        public int ScreenWidth { get; private set; }

        /// <summary>
        /// Gets the height in pixels for this device.
        /// </summary>
        public int ScreenHeight { get; private set; }

        /// <summary>
        /// Gets the aspect ratio for this device.
        /// The aspect ratio is determined by calculating based on the following ratios:
        /// 1.25, 1.33, 1.50, 1.66, 1.77
        /// </summary>
        public int AspectRatio { get; private set; }

        /// <summary>
        /// Gets the true aspect ratio for this device.
        /// The effective ratio is width / height expressed as an integer multiplied by 100.
        /// </summary>
        public int EffectiveAspectRatio { get; private set; }

        /// <summary>
        /// Gets the resolution for this device.
        /// Resolution is based on the width:
        /// 1920+ High, 960-1920 Standard, &lt;960 Low
        /// </summary>
        public MobileResolution Resolution { get; private set; }

        /// <summary>
        /// Sets the aspect ratio of the device.
        /// </summary>
        /// <param name="effectiveAspectRatio">
        /// Aspect ratio calculated by determining what ratio falls within.
        /// </param>
        /// <returns>
        /// Integer representing aspect ratio choosing from one of our supported aspect ratios.
        /// </returns>
        private int SetAspectRatio(int effectiveAspectRatio) 
        {
            int i = 0;

            for (; i < standardAspectRatios.Length; i++)
            {
                if (effectiveAspectRatio < standardAspectRatios[i])
                {
                    break;
                }
            }

            // Always take the closest ratio not greater than the effective one from our aspect ratio list
            i = Math.Max(0, i - 1);
            return standardAspectRatios[i];
        }
    }
}
