/*
 * The store, opened from the nav bar: one StoreItemButton per product of the store. A click buys
 * the product through UnityIAPHandler behind the loading popup; a completed purchase updates the
 * product's button.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using UI.Menus.Components;
using UnityIAP;
using Util;

namespace UI.Menus
{
	public class StoreMenu : MenuScript
	{
		public GameObject storeItemPrefab;
		public RectTransform itemList;

		public override void Init()
		{
			base.Init();
			itemList.DestroyChildren();
			foreach (Product product in UnityIAPHandler.Instance.Products)
			{
				var item = Instantiate(storeItemPrefab);
				item.transform.SetParent(itemList, false);
				var button = item.GetComponent<StoreItemButton>();
				button.Init(product);
				button.OnClick += item_OnClick;
			}
			UnityIAPHandler.Instance.OnPurchaseComplete += OnPurchaseComplete;
			UnityIAPHandler.Instance.OnPurchaseFail += OnPurchaseFail;
		}

		void item_OnClick(StoreItemButton button)
		{
			UIManager.Instance.ShowLoadingPopup("storemenu");
			UnityIAPHandler.Instance.Purchase(button.ItemId());
		}

		void OnPurchaseComplete(PurchaseEventArgs args)
		{
			UIManager.Instance.HideLoadingPopup("storemenu");
			foreach (var button in itemList.GetComponentsInChildren<StoreItemButton>())
			{
				if (button.ItemId() == args.purchasedProduct.definition.id)
					button.UpdateButton(args.purchasedProduct);
			}
		}

		void OnPurchaseFail(Product product, string reason)
		{
			UIManager.Instance.HideLoadingPopup("storemenu");
		}

		void OnDestroy()
		{
			UnityIAPHandler.Instance.OnPurchaseComplete -= OnPurchaseComplete;
			UnityIAPHandler.Instance.OnPurchaseFail -= OnPurchaseFail;
		}
	}
}
