/*
 * The game's side of the billing service. Init reads the store's product list (the resource that
 * UnityIAPConfiguration names) and hands its products to UnityPurchasing. Purchase asks the store
 * for a product; the answer comes later: a completed purchase raises OnPurchaseComplete (where
 * StoreInventory records it), a failed one OnPurchaseFail with the reason. A product the store
 * does not offer fails at once.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Purchasing;
using javax.json;

namespace UnityIAP
{
	public class UnityIAPHandler : IStoreListener
	{
		private static UnityIAPHandler instance_;
		private IStoreController controller;

		public event Action<PurchaseEventArgs> OnPurchaseComplete;
		public event Action<Product, string> OnPurchaseFail;

		public static UnityIAPHandler Instance
		{
			get
			{
				if (instance_ == null)
				{
					instance_ = new UnityIAPHandler();
				}
				return instance_;
			}
		}

		// The store's products; empty until the store is initialised.
		public Product[] Products
		{
			get { return controller == null ? new Product[0] : controller.products.all; }
		}

		public void Init()
		{
			TextAsset inventory = Resources.Load<TextAsset>(Path.GetFileNameWithoutExtension(UnityIAPConfiguration.UNITYIAP_JSON_INVENTORY_PATH));
			UnityIAPConfiguration configuration = new UnityIAPConfiguration(JsonReader.createReader(inventory.text).readObject());
			ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
			foreach (PurchasableItem item in configuration.AllPurchasableItems)
			{
				builder.AddProduct(item.Id, item.ProductType);
			}
			UnityPurchasing.Initialize(this, builder);
		}

		public Product GetProduct(string id)
		{
			return controller == null ? null : controller.products.WithID(id);
		}

		public bool ProductForSale(Product product)
		{
			return product.availableToPurchase;
		}

		public void Purchase(string productId)
		{
			Product product = GetProduct(productId);
			if (product == null || !ProductForSale(product))
			{
				OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
				return;
			}
			controller.InitiatePurchase(product);
		}

		public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
		{
			this.controller = controller;
		}

		public void OnInitializeFailed(InitializationFailureReason error)
		{
			SOLVEDEXDebug.LogError("Store initialisation failed: " + error);
		}

		// A purchase without a receipt is not paid for: it fails.
		public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
		{
			if (!e.purchasedProduct.hasReceipt)
			{
				OnPurchaseFailed(e.purchasedProduct, PurchaseFailureReason.SignatureInvalid);
			}
			else if (OnPurchaseComplete != null)
			{
				OnPurchaseComplete(e);
			}
			return PurchaseProcessingResult.Complete;
		}

		public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
		{
			if (OnPurchaseFail != null)
			{
				OnPurchaseFail(product, reason.ToString());
			}
		}
	}
}
