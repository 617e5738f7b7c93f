// Stand-in for the in-app purchase plugin (InApps, the device's store/billing): every product id is
// valid, there is no catalogue (prices are a placeholder), and the store answers unpaid unless a
// test sets AnswerPaid. What the store shows is printed on standard output.
using System;
using System.Collections.Generic;

public static class InApps
{
    // Only a test sets this; the store then answers paid.
    public static bool AnswerPaid = false;

    public static event Action<string[]> DidRecieveResponse;
    public static event Action<string> DidFailWithError;
    public static event Action<string> CompleteTransaction;
    public static event Action<string> FailedTransaction;
    public static event Action<string> CanceledTransaction;
    public static event Action<string> RestoreTransaction;

    // Non-consumable products bought paid, which a restore gives back.
    private static List<string> paidPersistentProducts = new List<string>();

    public static void Configure()
    {
    }

    public static void ValidateProductIds(HashSet<string> productIds)
    {
        if (DidRecieveResponse != null)
            DidRecieveResponse(new string[0]);
    }

    public static string FormattedPriceForProduct(string productId)
    {
        return "$?.??";
    }

    public static void BuyProduct(string productId, bool consumable)
    {
        if (AnswerPaid)
        {
            Console.WriteLine("[store] buy " + productId + ": paid");
            if (!consumable && !paidPersistentProducts.Contains(productId))
                paidPersistentProducts.Add(productId);
            if (CompleteTransaction != null)
                CompleteTransaction(productId);
        }
        else
        {
            Console.WriteLine("[store] buy " + productId + ": payment declined");
            if (FailedTransaction != null)
                FailedTransaction(productId);
        }
    }

    public static void RestorePurchases()
    {
        if (!AnswerPaid || paidPersistentProducts.Count == 0)
        {
            Console.WriteLine("[store] restore purchases: nothing to restore");
            return;
        }
        foreach (string productId in paidPersistentProducts.ToArray())
        {
            Console.WriteLine("[store] restore " + productId);
            if (RestoreTransaction != null)
                RestoreTransaction(productId);
        }
    }
}
