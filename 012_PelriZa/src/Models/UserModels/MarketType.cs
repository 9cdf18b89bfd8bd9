/*
 * Market segments; TorveFen.MarketType maps each one to translated display text.
 */
namespace PelriZa.Models.UserModels
{
    public enum MarketType
	{
		HIGHER_EDUCATION,
		K12,
		CORPORATE,
		GOVERNMENT,
		EVENT
	}
}
