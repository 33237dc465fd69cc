/*
 * Calls the GoogleIAB plugin with fixed product ids to exercise in-app billing: setup, inventory
 * query, purchases, single and batch consumption, and logging.
 */
using Prime31;


public class MerchantBridge : MonoBehaviourGUI
{

	// Use this for initialization
	void Start () {
	
	}

	public void initialize()
	{
		GoogleIAB.init( "YOUR_GOOGLE_PLAY_PUBLIC_KEY" );	

		// BroadcastMessage reaches this object and its children, so any printMessageToScreen
		// receiver there reports the step.
		gameObject.BroadcastMessage( "printMessageToScreen", "MerchantBridge.initialize" );
	}
	
	
	public void queryInventory()
	{
		string[] skus = new string[] { "com.prime31.testproduct", "android.test.purchased", "com.prime31.managedproduct" };
		GoogleIAB.queryInventory( skus );
	}
	
	
	public void testPurchase()
	{
		GoogleIAB.purchaseProduct( "android.test.purchased" );
	}


	public void consumeTestPurchase()
	{
		GoogleIAB.consumeProduct( "android.test.purchased" );
	}


	public void testUnavailableItem()
	{
		GoogleIAB.purchaseProduct( "android.test.item_unavailable" );
	}


	public void purchaseRealProduct()
	{
		// The second argument is a payload string sent along with the purchase.
		GoogleIAB.purchaseProduct( "com.prime31.testproduct", "payload that gets stored and returned" );
	}


	public void consumeRealPurchase()
	{
		GoogleIAB.consumeProduct( "com.prime31.testproduct" );
	}


	public void enableDetailedLogging( bool isOn )
	{
		GoogleIAB.enableLogging( isOn );
	}


	public void consumeMultiplePurchases()
	{
		string[] skus = new string[] { "com.prime31.testproduct", "android.test.purchased" };
		GoogleIAB.consumeProducts( skus );
	}


}
