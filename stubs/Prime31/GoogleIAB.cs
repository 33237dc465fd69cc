// Stands in for Prime31's Google Play billing plugin (GoogleIAB): billing is not supported, so nothing is bought or consumed.
public static class GoogleIAB
{
    public static void init(string publicKey)
    {
    }

    public static void enableLogging(bool shouldEnable)
    {
    }

    public static void queryInventory(string[] skus)
    {
    }

    public static void purchaseProduct(string sku, string developerPayload = "")
    {
    }

    public static void consumeProduct(string sku)
    {
    }

    public static void consumeProducts(string[] skus)
    {
    }
}
