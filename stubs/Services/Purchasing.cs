// Stand-in for Unity IAP (UnityEngine.Purchasing), a billing service that answers unpaid. It
// initialises at once with the products the game defines (id, type and the store listing's title
// and price); a purchase fails with PaymentDeclined and a restore finds nothing. Only a test's own
// call to StoreStandIn.ApproveNextPurchaseForTest() makes the next purchase succeed. The shape
// follows Unity IAP loosely: an IStoreListener is told of initialisation and of each purchase's
// result, and the store is reached through the controller it is given.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public enum ProductType
	{
		Consumable,
		NonConsumable
	}

	public enum PurchaseFailureReason
	{
		PurchasingUnavailable,
		ExistingPurchasePending,
		ProductUnavailable,
		SignatureInvalid,
		UserCancelled,
		PaymentDeclined,
		Unknown
	}

	/// <summary>
	/// A product as the game defines it. The title and price stand for the store's listing (what a
	/// real store returns as the product's metadata).
	/// </summary>
	public class ProductDefinition
	{
		public readonly string id;
		public readonly ProductType type;
		public readonly string listingTitle;
		public readonly string listingPrice;

		public ProductDefinition(string id, ProductType type, string listingTitle, string listingPrice)
		{
			this.id = id;
			this.type = type;
			this.listingTitle = listingTitle;
			this.listingPrice = listingPrice;
		}
	}

	public class ProductMetadata
	{
		public readonly string localizedPriceString;
		public readonly string localizedTitle;

		public ProductMetadata(string localizedPriceString, string localizedTitle)
		{
			this.localizedPriceString = localizedPriceString;
			this.localizedTitle = localizedTitle;
		}
	}

	public class Product
	{
		public readonly ProductDefinition definition;
		public readonly ProductMetadata metadata;

		internal Product(ProductDefinition definition)
		{
			this.definition = definition;
			metadata = new ProductMetadata(definition.listingPrice, definition.listingTitle);
		}
	}

	public interface IStoreListener
	{
		void OnInitialized(StoreController controller);

		/// <summary>A purchase (or a restored one) went through: grant it.</summary>
		void ProcessPurchase(Product product);

		void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
	}

	public class StoreController
	{
		private readonly IStoreListener listener;
		private readonly Dictionary<string, Product> products = new Dictionary<string, Product>();

		internal StoreController(IStoreListener listener, ProductDefinition[] definitions)
		{
			this.listener = listener;
			foreach (ProductDefinition definition in definitions)
			{
				products[definition.id] = new Product(definition);
			}
		}

		/// <summary>The store's product with that id, or null when the store has none.</summary>
		public Product WithID(string id)
		{
			Product product;
			products.TryGetValue(id, out product);
			return product;
		}

		public void InitiatePurchase(Product product)
		{
			if (StoreStandIn.approveNextPurchase)
			{
				StoreStandIn.approveNextPurchase = false;
				Debug.Log("Billing: purchase of " + product.definition.id + " approved (by the test)");
				listener.ProcessPurchase(product);
			}
			else
			{
				Debug.Log("Billing: purchase of " + product.definition.id + " declined (nothing is paid here)");
				listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
			}
		}

		/// <summary>Nothing was ever bought here, so the restore succeeds without restoring a product.</summary>
		public void RestoreTransactions(Action<bool> callback)
		{
			Debug.Log("Billing: restore finished, nothing to restore");
			callback(true);
		}
	}

	public static class UnityPurchasing
	{
		public static void Initialize(IStoreListener listener, ProductDefinition[] products)
		{
			Debug.Log("Billing: initialised with " + products.Length + " products");
			listener.OnInitialized(new StoreController(listener, products));
		}
	}

	/// <summary>
	/// Test-only: not part of Unity IAP and never called by the game.
	/// </summary>
	public static class StoreStandIn
	{
		internal static bool approveNextPurchase;

		/// <summary>The next purchase (one only) succeeds instead of being declined.</summary>
		public static void ApproveNextPurchaseForTest()
		{
			approveNextPurchase = true;
		}

		internal static void Reset()
		{
			approveNextPurchase = false;
		}
	}
}
