using System;

namespace Raltero.Api
{
    /// <summary>
    /// Enum of Store Proxy MobilePlatforms.
    /// </summary>
    public enum MobilePlatform : int
    {
        Ios,
        Android,
        Windows8,
        Any
    }

    /// <summary>
    /// Enumeration of SimpleDeviceType
    /// </summary>
    public enum SimpleDeviceType : int
    {
        Phone,
        Tablet
    }

    /// <summary>
    /// Enumeration of login options
    /// </summary>
    [Flags,
    Serializable]
    public enum LoginOptions : int
    {
        None = 0,
        NoPasswordEncryption = 1 << 0,
        GuestContext = 1 << 1,
        AutoCreate = 1 << 2,
        Guest = GuestContext,
        Cached = NoPasswordEncryption
    }

    /// <summary>
    /// Enumeration of payment contexts
    /// </summary>
    public enum PaymentContext : int
    {
        Apple,
        Google,
        Amazon,
        Windows
    }

    /// <summary>
    /// Enumeration of proxy contexts
    /// </summary>
    public enum ProxyContextType : int
    {
        Proxy,
        Raltero,
        Gartania,
        Guest,
        Social,
        Both,
        None,
        FACEBOOK,
        RALTERO = Raltero,
        GARTANIA = Gartania,
        Email = Raltero,
        Registered = Raltero,
        Anonymous = Guest
    }

    /// <summary>
    /// Enumeration of login provider types
    /// </summary>
    public enum LoginProviderType : int
    {
        Raltero,
        Gartania,
        Google,
        Twitter,
        Yahoo,
        Facebook,
        Guest,
        Proxy,
        MyFourWheelTrail,
        Email,
        FacebookToken,
        Mac,
        PlayStation,
        GameCenter,
        PlayService,
        Amazon,
        Dashboard,
        IntuitIapGuest,
        SwordAndSupplyGuest,
        None = Guest,
        RalteroGuest = Guest,
        SOCIAL_GUEST = Guest,
        FB_PROVIDER = Facebook,
        GooglePlus = Google
    }

    /// <summary>
    /// Enumeration of proxy provider types
    /// </summary>
    public enum ProxyProviderType : int
    {
        Raltero,
        Gartania,
        Gigya,
        Facebook,
        Guest
    }

    /// <summary>
    /// Enumeration describing the resolution of the mobile device
    /// </summary>
    public enum MobileResolution : int
    {
        Low,
        Standard,
        High,
        Iphone2G = Low,
        HighRes = High
    }

    /// <summary>
    /// Enumeration describing the reason for pausing or resuming
    /// </summary>
	public enum PauseResumeReason : int
	{
        User,
        Application,
        Notification
	}

    /// <summary>
    /// Enumeration for version comparing
    /// </summary>
    [Flags,
    Serializable]
    public enum VersionCompare : int
    {
        Equal               = 1 << 0,
        LessThan            = 1 << 1,
        GreaterThan         = 1 << 2,
        LessThanOrEqual     = (Equal | LessThan),
        GreaterThanOrEqual  = (Equal | GreaterThan)
    }
}
