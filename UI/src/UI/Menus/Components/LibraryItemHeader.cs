/*
 * Shows a header row for a coloring book group and styles it as locked or unlocked. Init stores
 * the group, sets the title, sizes the row and applies the state. For a locked group it also
 * subscribes to the purchase-complete event of UnityIAPHandler, so a later purchase can restyle
 * the row. OnDestroy removes that subscription, and Click forwards to OnClick listeners.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using UnityIAP;

namespace UI.Menus.Components
{
	public class LibraryItemHeader : MonoBehaviour
	{
		public delegate void OnClickDelegate(LibraryItemHeader button);
		public event OnClickDelegate OnClick;
		
		public ColoringBookGroup group { get; set; }
		public Text label;

		public Image background;
		public GameObject lockIcon;

		public Color lockedBgColor;
		public Color lockedLabelColor;

		public Color unlockedBgColor;
		public Color unlockedLabelColor;

		public void Init(string title)
		{
			Init(null,title);
		}

		public void Init(ColoringBookGroup group,string title)
		{
			this.group = group;
			label.text = title;
			// The height is read after the text is assigned, so it follows the new title.
			GetComponent<LayoutElement>().preferredHeight = label.preferredHeight;
			UpdateLockedState();

			if(group != null && !group.Unlocked())
			{
				// Removing the handler before adding it keeps repeated Init calls from subscribing
				// more than once.
				UnityIAPHandler.Instance.OnPurchaseComplete -= OnPurchaseComplete;
				UnityIAPHandler.Instance.OnPurchaseComplete += OnPurchaseComplete;
			}
		}

		private void UpdateLockedState()
		{
			if(group == null || group.Unlocked())
			{
				label.color = unlockedLabelColor;
				background.color = unlockedBgColor;

				lockIcon.gameObject.SetActive(false);
				// With the Button disabled, only locked headers react to clicks.
				GetComponent<Button>().enabled = false;
			}
			else
			{
				label.color = lockedLabelColor;
				background.color = lockedBgColor;

				lockIcon.gameObject.SetActive(true);
				GetComponent<Button>().enabled = true;
			}
		}

		private void OnDestroy()
		{
			UnityIAPHandler.Instance.OnPurchaseComplete -= OnPurchaseComplete;
		}

		public void Click()
		{
			if(OnClick != null){ OnClick(this); }
		}


		public void OnPurchaseComplete(PurchaseEventArgs args)
		{
			SOLVEDEXDebug.Log("Header Button Purhcase Successful");
			// This runs on any completed purchase, not only this group's, and asks
			// group.Unlocked() again.
			UpdateLockedState();
		}
	}
}
