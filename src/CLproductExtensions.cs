using UnityEngine.Purchasing;

/// <summary>
/// The store's listing of a Unity IAP product, as the store screens read it (Unity IAP keeps it in
/// product.metadata).
/// </summary>
public static class CLproductExtensions {

	public static string GetLocalizedPriceString (this Product product)
	{
		return product.metadata.localizedPriceString;
	}

	public static string GetLocalizedTitle (this Product product)
	{
		return product.metadata.localizedTitle;
	}
}
