// Stand-in for the in-app billing plugin: logs each request; the store answers, but no purchase ever succeeds.
using UnityEngine;

public class InAppBilling
{
    public static readonly InAppBilling instance = new InAppBilling();

    public bool IsBankAvailable { get { return true; } }

    public void PurchaseProduct(string sku)
    {
        Debug.Log("InAppBilling.PurchaseProduct " + sku + ": not purchased");
    }
}
