/// <summary>
/// Whether the free-coins treasure chest can be collected now.
/// </summary>
public enum TreasureChestStates
{
    TreasureOpen,
    TreasureClose
}
