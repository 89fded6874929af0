/*
 * Offers the product that unlocks a palette, a group of pages (the group's product, else its
 * book's) or everything (the buy-all), with the store's price. Unlock buys it through
 * UnityIAPHandler behind the loading popup "unlockpopup", which goes when the store answers; a
 * completed purchase of the product raises OnUnlock and closes the popup.
 */
using System;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Game;
using UnityIAP;

namespace UI.Popups
{
	public class UnlockPopup : BasicPopup
	{
		public Text priceText;

		public event Action OnUnlock;

		private string productId;

		public void Init(Palette palette)
		{
			Init("UNLOCK_PALETTE_TITLE", "UNLOCK_PALETTE_DESC", palette.storeItemId);
		}

		public void Init(ColoringBookGroup group)
		{
			string id = string.IsNullOrEmpty(group.storeItemId) && group.book != null ? group.book.storeItemId : group.storeItemId;
			Init("UNLOCK_GROUP_TITLE", "UNLOCK_GROUP_DESC", id);
		}

		// A daily page's button has no group: the page's own is sold.
		public void Init(ColoringBookGroup group, ColoringBookPage page)
		{
			Init(group ?? page.group);
		}

		public void InitBuyAll()
		{
			Init("UNLOCK_ALL_TITLE", "UNLOCK_ALL_DESC", StoreInventory.BUY_ALL_STORE_ID);
		}

		private void Init(string title, string description, string id)
		{
			Init(title, description);
			productId = id;
			Product product = UnityIAPHandler.Instance.GetProduct(id);
			priceText.text = product == null ? string.Empty : product.metadata.localizedPriceString;
			UnityIAPHandler.Instance.OnPurchaseComplete += OnPurchaseComplete;
			UnityIAPHandler.Instance.OnPurchaseFail += OnPurchaseFail;
		}

		public void Unlock()
		{
			UIManager.Instance.ShowLoadingPopup("unlockpopup");
			UnityIAPHandler.Instance.Purchase(productId);
		}

		private void OnPurchaseComplete(PurchaseEventArgs args)
		{
			UIManager.Instance.HideLoadingPopup("unlockpopup");
			if (args.purchasedProduct.definition.id == productId)
			{
				if (OnUnlock != null) OnUnlock();
				Close();
			}
		}

		private void OnPurchaseFail(Product product, string reason)
		{
			UIManager.Instance.HideLoadingPopup("unlockpopup");
		}

		private void OnDestroy()
		{
			UnityIAPHandler.Instance.OnPurchaseComplete -= OnPurchaseComplete;
			UnityIAPHandler.Instance.OnPurchaseFail -= OnPurchaseFail;
		}
	}
}
