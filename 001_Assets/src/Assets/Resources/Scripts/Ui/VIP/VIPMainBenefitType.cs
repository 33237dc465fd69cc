/// <summary>
/// Which column of the VIP benefit table a benefit row stands in.
/// </summary>
public enum VIPMainBenefitType {
    CURR_LEVEL_BASIC,
    CURR_LEVEL_PREMIUM,
    NEXT_LEVEL_BASIC,
    NEXT_LEVEL_PREMIUM
}
