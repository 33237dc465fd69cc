/// <summary>
/// The gift boxes (chests) a player can be given, by their server names.
/// </summary>
public enum GiftBoxType
{
	giftbox_free,
	giftbox_1,
	giftbox_2,
	giftbox_3,
	wood_box,
	gold_box,
	ancient_box,
	kahuna,
	pele,
	event_chest
}
