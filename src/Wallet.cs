/*
 * Runs in-app purchases of in-game money through Unity IAP. Init registers the money products and
 * hooks the game server's payment verification events, and OnInitialized stores the controller and
 * fills the static SkuPrices table that wallet buttons read. BuyItem starts a purchase and raises
 * the processing indicator. ProcessPurchase validates the receipt, records Google Play purchases
 * by token, notifies the server and rebuilds the wallet buttons, while OnPurchaseFailed and the
 * verification handlers lower the indicator again.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using System.Collections.Generic;

public class Wallet : MonoBehaviour, IStoreListener
{
	public const string SKU_MONEY_PREFIX = "sku_money_";
	
	private const string GOOGLE_STORE_MONEY_PREFIX = "tlmoney_";	// только для Google Store
	private const string APPLE_STORE_MONEY_PREFIX = "money_";	// только для Apple Store
	
	/// <summary>
	/// Static, so Initialized reports true for any Wallet once any instance has received
	/// OnInitialized.
	/// </summary>
	private static IStoreController mStoreController;
	private static IExtensionProvider mStoreExtensionProvider;
	
	/// <summary>
	/// Maps sku_money_ ids to localized price strings; it stays null until store initialization
	/// succeeds, which UIWalletItem checks for.
	/// </summary>
	public static Dictionary<string, string> SkuPrices { get; private set; }
	
	private bool Initialized
	{
		get { return mStoreController != null && mStoreExtensionProvider != null; }
	}
	
	bool mProcessingPayment = false;
	/// <summary>
	/// Setting this also plays the Processing object's tween forward for true and in reverse for
	/// false, when that tween was found.
	/// </summary>
	private bool mProcessing
	{
		get
		{
			return mProcessingPayment;
		}
		
		set
		{
			mProcessingPayment = value;
			
			if (mProcessingAlphaTweener != null)
			{
				mProcessingAlphaTweener.enabled = true;
				
				if (value)
				{
					mProcessingAlphaTweener.PlayForward();
				}
				else
				{
					mProcessingAlphaTweener.PlayReverse();
				}
			}
		}
	}
	
	private UITweener mProcessingAlphaTweener = null;
	
	private void Start()
	{
		GameObject go = GameObject.Find("Processing");
		if (go != null)
		{
			mProcessingAlphaTweener = go.GetComponent<UITweener>();
			if (mProcessingAlphaTweener != null)
			{
				// Kept disabled so the tween does not run until mProcessing is first set.
				mProcessingAlphaTweener.enabled = false;
			}
		}
	}
	
	// Use this for initialization
	public void Init()
	{
		// Prevents registering the products and event handlers a second time.
		if (Initialized)
		{
			return;
		}
		
		ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
		
		// Four products are registered per i, 24 in all: for i = 3 they are sku_money_103, 203,
		// 1103 and 1203, and sku_money_203 maps to tlmoney_203 on Google Play and money_203 on the
		// Apple store.
		for (int i = 1; i <= 6; i++)
		{
			string id;
			
			id = (100 + i).ToString();
			builder.AddProduct(SKU_MONEY_PREFIX + id, ProductType.Consumable,
				new IDs()
			{
				{ GOOGLE_STORE_MONEY_PREFIX + id, GooglePlay.Name },
				{ APPLE_STORE_MONEY_PREFIX + id, AppleAppStore.Name }
			});
			
			id = (200 + i).ToString();
			builder.AddProduct(SKU_MONEY_PREFIX + id, ProductType.Consumable,
				new IDs()
			{
				{ GOOGLE_STORE_MONEY_PREFIX + id, GooglePlay.Name },
				{ APPLE_STORE_MONEY_PREFIX + id, AppleAppStore.Name }
			});
			
			id = (1100 + i).ToString();
			builder.AddProduct(SKU_MONEY_PREFIX + id, ProductType.Consumable,
				new IDs()
			{
				{ GOOGLE_STORE_MONEY_PREFIX + id, GooglePlay.Name },
				{ APPLE_STORE_MONEY_PREFIX + id, AppleAppStore.Name }
			});
			
			id = (1200 + i).ToString();
			builder.AddProduct(SKU_MONEY_PREFIX + id, ProductType.Consumable,
				new IDs()
			{
				{ GOOGLE_STORE_MONEY_PREFIX + id, GooglePlay.Name },
				{ APPLE_STORE_MONEY_PREFIX + id, AppleAppStore.Name }
			});
		}
		
		// The verification handlers are attached only when the server is already logged in;
		// otherwise this instance receives no verification results.
		if (CyroNor.TunerLife.Global.Server != null && CyroNor.TunerLife.Global.Server.LoggedIn)
		{
			CyroNor.TunerLife.Global.Server.PaymentVerificationSucceeded += OnPaymentVerificationSucceeded;
			CyroNor.TunerLife.Global.Server.PaymentVerificationFailed += OnPaymentVerificationFailed;
		}
		else
		{
			Debug.Log("[Wallet] Server not logged in.");
		}
		
		// Initialization is asynchronous; its result arrives in OnInitialized or
		// OnInitializeFailed.
		UnityPurchasing.Initialize(this, builder);
	}
	
	void OnDestroy()
	{
		if (CyroNor.TunerLife.Global.Server != null)
		{
			CyroNor.TunerLife.Global.Server.PaymentVerificationSucceeded -= OnPaymentVerificationSucceeded;
			CyroNor.TunerLife.Global.Server.PaymentVerificationFailed -= OnPaymentVerificationFailed;
		}
	}
	
	/////////////////////////////////////////////////
	//
	// IStoreListener implementation
	//
	/////////////////////////////////////////////////
	
	public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
	{
		// The store references and prices are set here; until then BuyItem returns without buying
		// and price labels stay unset.
		Debug.Log("[Wallet] UnityPurchasing Initialized");
		// Purchasing has succeeded initializing. Collect our Purchasing references.
		// Overall Purchasing system, configured with products for this application.
		mStoreController = controller;
		// Store specific subsystem, for accessing device-specific store features.
		mStoreExtensionProvider = extensions;
		
		// Fetch localized prices
		SkuPrices = new Dictionary<string, string>();
		// Reads the same 24 ids that Init registered; an id the store does not return gets no
		// price entry.
		for (int i = 1; i <= 6; i++)
		{
			string sku;
			
			sku = SKU_MONEY_PREFIX + (100 + i).ToString();
			Product product = mStoreController.products.WithID(sku);
			if (product != null)
				SkuPrices[sku] = product.metadata.localizedPriceString;
			
			sku = SKU_MONEY_PREFIX + (200 + i).ToString();
			product = mStoreController.products.WithID(sku);
			if (product != null)
				SkuPrices[sku] = product.metadata.localizedPriceString;
			
			sku = SKU_MONEY_PREFIX + (1100 + i).ToString();
			product = mStoreController.products.WithID(sku);
			if (product != null)
				SkuPrices[sku] = product.metadata.localizedPriceString;
			
			sku = SKU_MONEY_PREFIX + (1200 + i).ToString();
			product = mStoreController.products.WithID(sku);
			if (product != null)
				SkuPrices[sku] = product.metadata.localizedPriceString;
		}
	}
	
	public void OnInitializeFailed(InitializationFailureReason error)
	{
		Debug.Log("[Wallet] UnityPurchasing initialization FAILED: " + error);
	}
	
	/// <summary>
	/// Called when a purchase completes.
	/// May be called at any time, not only on startup.
	/// Required to keep processing purchases carried out after the game starts, e.g. deferred purchases.
	/// </summary>
	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
	{
		Debug.Log("[Wallet] Purchase succeeded: " + e.purchasedProduct.definition.id);
		
		// The validator checks the receipt with the Google Play and Apple key data and the app's
		// bundle identifier, and Validate throws IAPSecurityException for an invalid receipt.
		CrossPlatformValidator validator = new CrossPlatformValidator(GooglePlayTangle.Data(), AppleTangle.Data(), Application.bundleIdentifier);  
		
		bool success = true;
		
		try {
			// On Google Play, result will have a single product enumerated.
			// On Apple stores, receipts contain multiple products.
			IPurchaseReceipt[] result = validator.Validate(e.purchasedProduct.receipt);
			Debug.Log("[Wallet] Receipt is valid");
			foreach (IPurchaseReceipt productReceipt in result) {
				// Only Google Play receipts are recorded and reported to the server, and only
				// while the server is logged in.
				if (CyroNor.TunerLife.Global.Server != null && CyroNor.TunerLife.Global.Server.LoggedIn)
				{
					GooglePlayReceipt google = productReceipt as GooglePlayReceipt;
					if (google != null)
					{
						// Store in Storeage
						mProductsToConsume[google.purchaseToken] = e.purchasedProduct;
						// The product is stored under its purchase token before the server is
						// notified, so the verification reply, which carries that token, can find
						// it.
						CyroNor.TunerLife.Global.Server.Payment.NotifyOrderSucceded(e.purchasedProduct.definition.storeSpecificId, google.purchaseToken);
					}
				}
			}
		} catch (IAPSecurityException) {
			Debug.Log("[Wallet] Invalid receipt");
			success = false;
		}
		
		// A valid receipt marks the user as having paid and rebuilds the wallet buttons through
		// UIWallet.Reinit, which switches them to the non-first packs.
		if (success)
		{
			if (Response.userLogin != null)
				Response.userLogin.hasPayed = true;
			
			UIWallet.Reinit();
			
			mProcessing = false;
			
			// Pending tells Unity IAP the transaction is not finished yet; both outcomes return it
			// after lowering the processing indicator.
			return PurchaseProcessingResult.Pending;
		}
		else
		{
			mProcessing = false;
			return PurchaseProcessingResult.Pending;
		}
	}
	
	public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
	{
		// Store-reported failures, including cancellations, end here and only lower the processing
		// indicator.
		Debug.Log(string.Format("[Wallet] OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, reason));
		mProcessing = false;
	}
	
	void OnPaymentVerificationSucceeded(CyroNor.DataEventArgs e)
	{
		Debug.Log("[Wallet] OnPaymentVerificationSucceeded");
		// Success and failure both go through OnPaymentVerificationResult, so handling does not
		// depend on which event fired.
		OnPaymentVerificationResult(e.Data);
	}
	
	void OnPaymentVerificationFailed(CyroNor.DataEventArgs e)
	{
		Debug.Log("[Wallet] OnPaymentVerificationFailed");
		OnPaymentVerificationResult(e.Data);
	}
	
	void OnPaymentVerificationResult(CyroNor.ExpandoObject data)
	{
		mProcessing = false;
		
		if (data != null && data.HasMember("token"))
		{
			Debug.Log("[Wallet] data has token");
			string token = (string)data["token"];
			Product product = null;
			// A matching token removes the stored product from mProductsToConsume; an unknown or
			// null token leaves the table unchanged, but the indicator is lowered in every case.
			if (token != null && mProductsToConsume.TryGetValue(token, out product) && product != null)
			{
				Debug.Log("[Wallet] product found... calling ConfirmPendingPurchase");
				mProductsToConsume.Remove(token);
			}
			else
			{
				Debug.Log("[Wallet] product NOT found");
			}
		}
	}
	
	Dictionary<string, Product> mProductsToConsume = new Dictionary<string, Product>();
	
	public void BuyItem(int index)
	{
		// Before store initialization completes, a purchase request is dropped without any
		// feedback to the UI.
		if (!Initialized)
		{
			return;
		}
		
		// index is the full sku number: for example, 1203 gives sku_money_1203, the id that
		// UIWalletItem passes and Init registered.
		string sku = SKU_MONEY_PREFIX + index.ToString();
		Debug.Log("[Wallet] BuyItem " + sku + " ... was processing = " + mProcessing);
		Product product = mStoreController.products.WithID(sku);
		if (product != null && product.availableToPurchase)
		{
			Debug.Log(string.Format("[Wallet] Purchasing product asychronously: '{0}'", product.definition.id));
			// The indicator goes up before the asynchronous purchase starts; ProcessPurchase or
			// OnPurchaseFailed lowers it.
			mProcessing = true;
			mStoreController.InitiatePurchase(product);
		}
		else
		{
			Debug.Log("[Wallet] BuyItem: FAIL. Not purchasing product, either is not found or is not available for purchase");
		}
	}
}
