// Stand-in for the app store's in-app purchases: it answers every purchase unpaid; only a test's own call to PayNextPurchase makes one paid.
using System;
using System.Collections.Generic;

public class AppStore
{
    private static HashSet<string> products;
    private static bool payNext;

    public static bool IsInitialized => products != null;

    public static void Initialize(IEnumerable<string> productIds)
    {
        products = new HashSet<string>(productIds);
    }

    public static void PayNextPurchase()
    {
        payNext = true;
    }

    // Answers whether the product was paid for; an unknown product never is.
    public static void Purchase(string productId, Action<string, bool> onResult)
    {
        bool paid = payNext && products.Contains(productId);
        payNext = false;
        onResult(productId, paid);
    }
}
