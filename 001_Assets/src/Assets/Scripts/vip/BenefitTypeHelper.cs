public static class BenefitTypeHelper
{
	// the analytics category of a benefit: what kind of effect it has
	public static string GetCategory(BenefitType benefitType)
	{
		string name = benefitType.ToString();
		if (name.StartsWith("MULT_"))
		{
			return "multiplier";
		}
		if (name.StartsWith("DAILY_"))
		{
			return "daily";
		}
		if (name.EndsWith("_TIMER"))
		{
			return "timer";
		}
		return "feature";
	}
}
