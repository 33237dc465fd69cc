// The coin store panel shown when VIP is available (CoinsPurchaseUI.storeV2).
public class TokenStorePanelV2 : TokenStorePanel
{
}
