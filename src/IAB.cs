using UnityEngine;
#if UNITY_ANDROID
using android.app;
#endif

public static class IAB
{
	public static void Init()
	{
	}

	public static void ProductsRequest(string[] productIds)
	{
	}

	public static void RequestProductPayment(string productId)
	{
	}

	public static void ConsumePurchase(string purchaseToken)
	{
	}
}
