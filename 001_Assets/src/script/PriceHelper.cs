using System;
using System.Globalization;
using Raltero.Api;

// Price texts of the store's products (token prices are abbreviated by SmartMoney.AbbreviatePrice).
public static class PriceHelper {

    // The product's price as the store shows it, e.g. "$0.99".
    public static string GetPriceTextFromProduct(IPlatformProduct product) {
        return product.CurrencySymbol + product.Price.ToString("0.00", CultureInfo.InvariantCulture);
    }

    // The amount in a price text in cents ("$2.99" and "2,99 €" give 299); 0 when the text holds no amount.
    public static int GetPriceInCentsFromText(string priceText) {
        if (string.IsNullOrEmpty(priceText))
            return 0;

        string digits = string.Empty;
        int decimals = -1;
        foreach (char c in priceText) {
            if (char.IsDigit(c)) {
                digits += c;
                if (decimals >= 0)
                    decimals++;
            }
            else if ((c == '.' || c == ',') && digits.Length > 0) {
                decimals = 0;
            }
        }

        if (digits.Length == 0)
            return 0;

        long amount = long.Parse(digits, CultureInfo.InvariantCulture);
        if (decimals < 0)
            return (int)(amount * 100);
        if (decimals == 2)
            return (int)amount;
        if (decimals == 1)
            return (int)(amount * 10);
        // a thousands separator ("1,000"): whole units
        return (int)(amount * 100);
    }
}
