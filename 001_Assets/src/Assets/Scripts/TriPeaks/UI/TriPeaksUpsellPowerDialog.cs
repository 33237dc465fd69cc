/*
 * Holds the per-booster tables the upsell controller reads by booster index: titles, descriptions,
 * cent prices and token prices, plus the flag that chooses coin or real-money pricing. Awake
 * restores the ten default token prices when the serialized array is empty; the first instance
 * becomes Inst and is cleared on destroy.
 */
using UnityEngine;
using UnityEngine.UI;
using Ixviro.V1_0;
using EventStates = Ixviro.V1_1.EventStates;

public class TriPeaksUpsellPowerDialog : Dispatcher
{
//able to purchase booster
    public static TriPeaksUpsellPowerDialog Inst;

	public EventStates upsellPowersEventstates;

	public string[] powerTitles = null;
    public string[] powerDescription = null;
    public int[] powerPrices = null;
    	
	public int[] powerTokenPrices = new int[10]{100, 110, 120, 130, 140, 150, 160, 170, 180, 190};

	public bool useTokenPrice;

	public Texture2D purchaseImage;

    protected override void Awake()
    {
        base.Awake();
        if(Inst == null)
        {
            Inst = this;
        }
		if(powerTokenPrices.Length == 0) {
			powerTokenPrices = new int[10]{100, 110, 120, 130, 140, 150, 160, 170, 180, 190};
		}
    }

    void OnDestroy()
    {
        if (Inst == this)
        {
            Inst = null;
        }
    }
}
