/*
 * Shows a store product's localized title and price. Init caches the Button before UpdateButton
 * runs, because UpdateButton disables it for an owned non-consumable.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using UnityIAP;

namespace UI.Menus.Components
{
	public class StoreItemButton : MonoBehaviour
	{
		public delegate void OnClickDelegate(StoreItemButton button);
		public event OnClickDelegate OnClick;

		private Product product;
		public Text titleLabel;
		public Text priceLabel;

		private Button button;

		public void Init(Product p)
		{
			button = GetComponent<Button>();
			UpdateButton(p);
		}

		public void UpdateButton(Product p)
		{
			product = p;
			titleLabel.text = product.metadata.localizedTitle;
			
			// A non-consumable with a receipt is already owned, so it shows "Purchased" instead of
			// a price.
			if(p.definition.type == ProductType.NonConsumable && p.hasReceipt)
			{
				priceLabel.text = "Purchased";
				button.interactable = false;
			}
			else
			{
				priceLabel.text = p.metadata.localizedPriceString;
			}
		}

		public string ItemId()
		{
			// The product is set only by UpdateButton, so call Init first.
			return product.definition.id;
		}
			
		public void Click()
		{
			if(OnClick != null){ OnClick(this); }
		}
	}
}
