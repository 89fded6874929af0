/*
 * A question: the confirm button (its label a localization key) raises OnConfirm and closes the
 * popup; cancelling only closes it.
 */
using System;
using UnityEngine.UI;

namespace UI.Popups
{
	public class ConfirmPopup : BasicPopup
	{
		public Text confirmText;

		public event Action OnConfirm;

		public void Init(string title, string description, string confirm)
		{
			Init(title, description);
			confirmText.text = SOLVEDEXLocalization.Instance.getString(confirm);
		}

		public void Confirm()
		{
			if (OnConfirm != null) OnConfirm();
			Close();
		}
	}
}
