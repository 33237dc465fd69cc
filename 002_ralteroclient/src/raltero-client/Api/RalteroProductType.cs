namespace Raltero.Api
{
	/// <summary>
	/// The kind of a RALTERO product.
	/// </summary>
	public enum RalteroProductType
	{
		TokenBundle = 0,
		Boost = 1,
		Token = TokenBundle,
		Item = Boost
	}
}
