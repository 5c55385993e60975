using UnityEngine.Purchasing;

// The store's listing of the game's products: each product id's title and price, as the store's
// console holds them. The host registers it with the billing stand-in, as it registers the ground
// types' bundles; the game reads it from the store's products.
public static partial class SceneBuilder
{
	static void registerStoreListing()
	{
		StoreStandIn.ListProduct("coin_doubler", "Coin Doubler", "£0.99");
		StoreStandIn.ListProduct("coin_tripler", "Coin Tripler", "£0.99");
		StoreStandIn.ListProduct("disable_ads", "Disable Ads", "£1.99");
		StoreStandIn.ListProduct("coins_1", "500 coins", "£0.99");
		StoreStandIn.ListProduct("coins_2", "1,500 coins", "£1.99");
		StoreStandIn.ListProduct("coins_3", "4,000 coins", "£4.99");
	}
}
