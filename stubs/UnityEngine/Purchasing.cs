// Stand-in for Unity IAP (UnityEngine.Purchasing.dll, Security, and the project's generated tangle classes): a store that answers unpaid.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
	public enum ProductType { Consumable = 0 }

	public enum InitializationFailureReason { PurchasingUnavailable = 0 }

	public enum PurchaseFailureReason { PurchasingUnavailable = 0 }

	public enum PurchaseProcessingResult { Pending = 1 }

	public interface IExtensionProvider
	{
	}

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
	}

	public static class GooglePlay
	{
		public const string Name = "GooglePlay";
	}

	public static class AppleAppStore
	{
		public const string Name = "AppleAppStore";
	}

	// A product's id in each store: { "store id", StoreName }.
	public class IDs : IEnumerable
	{
		internal readonly Dictionary<string, string> byStore = new Dictionary<string, string>();

		public void Add(string id, params string[] stores)
		{
			foreach (string store in stores)
			{
				byStore[store] = id;
			}
		}

		public IEnumerator GetEnumerator()
		{
			return byStore.GetEnumerator();
		}
	}

	public class ProductDefinition
	{
		public string id { get; internal set; }
		public string storeSpecificId { get; internal set; }
	}

	// No store answers here with a price: the price string is empty.
	public class ProductMetadata
	{
		public string localizedPriceString { get; internal set; } = string.Empty;
	}

	public class Product
	{
		public ProductDefinition definition { get; internal set; }
		public ProductMetadata metadata { get; internal set; } = new ProductMetadata();
		public bool availableToPurchase { get; internal set; }
		public string receipt { get; internal set; }
	}

	public class ProductCollection
	{
		internal readonly List<Product> all = new List<Product>();

		public Product WithID(string id)
		{
			return all.FirstOrDefault(p => p.definition.id == id);
		}
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; internal set; }
	}

	public class StandardPurchasingModule
	{
		internal static bool approvePurchases;

		public static StandardPurchasingModule Instance()
		{
			return new StandardPurchasingModule();
		}

		// For tests only: lets the next purchases go through to ProcessPurchase (their receipts still
		// fail validation). Without it every purchase ends in OnPurchaseFailed.
		public static void TestApprovePurchases(bool approve)
		{
			approvePurchases = approve;
		}
	}

	public class ConfigurationBuilder
	{
		internal readonly ProductCollection products = new ProductCollection();

		public static ConfigurationBuilder Instance(StandardPurchasingModule first)
		{
			return new ConfigurationBuilder();
		}

		// On this Android device the store id is the Google Play one.
		public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
		{
			string storeId;
			if (!storeIDs.byStore.TryGetValue(GooglePlay.Name, out storeId))
			{
				storeId = id;
			}
			products.all.Add(new Product { definition = new ProductDefinition { id = id, storeSpecificId = storeId }, availableToPurchase = true });
			return this;
		}
	}

	public static class UnityPurchasing
	{
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			listener.OnInitialized(new Store(listener, builder.products), new Extensions());
		}

		class Extensions : IExtensionProvider
		{
		}

		class Store : IStoreController
		{
			readonly IStoreListener listener;

			public Store(IStoreListener listener, ProductCollection products)
			{
				this.listener = listener;
				this.products = products;
			}

			public ProductCollection products { get; private set; }

			// No billing here: a purchase fails unless a test approved purchases.
			public void InitiatePurchase(Product product)
			{
				if (!StandardPurchasingModule.approvePurchases)
				{
					listener.OnPurchaseFailed(product, PurchaseFailureReason.PurchasingUnavailable);
					return;
				}
				product.receipt = "{\"Store\":\"" + GooglePlay.Name + "\",\"TransactionID\":\"" + Guid.NewGuid() + "\",\"Payload\":\"\"}";
				listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
			}
		}
	}
}

namespace UnityEngine.Purchasing.Security
{
	public class IAPSecurityException : Exception
	{
		public IAPSecurityException(string message) : base(message)
		{
		}
	}

	public interface IPurchaseReceipt
	{
	}

	public class GooglePlayReceipt : IPurchaseReceipt
	{
		public string purchaseToken { get; private set; }
	}

	// The receipt check: with no store keys here no receipt is valid.
	public class CrossPlatformValidator
	{
		public CrossPlatformValidator(byte[] googlePublicKey, byte[] appleRootCert, string appBundleId)
		{
		}

		public IPurchaseReceipt[] Validate(string unityIAPReceipt)
		{
			throw new IAPSecurityException("No store key to check the receipt against.");
		}
	}

	// The project's generated key holders; they hold no key here.
	public static class GooglePlayTangle
	{
		public static byte[] Data()
		{
			return new byte[0];
		}
	}

	public static class AppleTangle
	{
		public static byte[] Data()
		{
			return new byte[0];
		}
	}
}
