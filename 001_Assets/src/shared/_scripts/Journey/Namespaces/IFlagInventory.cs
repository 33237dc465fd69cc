// The player's flags, as the ads' gamification meter is given them.
public interface IFlagInventory
{
}
