// Stand-in for Unity IAP (UnityEngine.Purchasing), a billing service that answers unpaid. The store's
// listing (each product id's title and price, as a store's console holds them) is registered by the
// host (StoreStandIn.ListProduct); the game defines its products by id and type only. It initialises
// at once with the defined products that are listed; a purchase fails with PaymentDeclined and a
// restore finds nothing. Only a test's own call to StoreStandIn.ApproveNextPurchaseForTest() makes the
// next purchase succeed. The shape follows Unity IAP loosely: an IStoreListener is told of
// initialisation and of each purchase's result, and the store is reached through the controller it
// is given.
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
	/// A product as the game defines it.
	/// </summary>
	public class ProductDefinition
	{
		public readonly string id;
		public readonly ProductType type;

		public ProductDefinition(string id, ProductType type)
		{
			this.id = id;
			this.type = type;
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

		internal Product(ProductDefinition definition, ProductMetadata metadata)
		{
			this.definition = definition;
			this.metadata = metadata;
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
				ProductMetadata listing;
				if (StoreStandIn.listing.TryGetValue(definition.id, out listing))
				{
					products[definition.id] = new Product(definition, listing);
				}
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
	/// The stand-in's own side, not part of Unity IAP and never called by the game: the host lists
	/// the store's products; only a test approves a purchase.
	/// </summary>
	public static class StoreStandIn
	{
		internal static bool approveNextPurchase;
		internal static readonly Dictionary<string, ProductMetadata> listing = new Dictionary<string, ProductMetadata>();

		/// <summary>The store's listing of a product id: its title and price.</summary>
		public static void ListProduct(string id, string title, string price)
		{
			listing[id] = new ProductMetadata(price, title);
		}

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
