/*
 * Base of the popups that UIManager opens over the menus. Close takes the popup down through
 * UIManager and then raises OnClose; the back key closes only a dismissable popup.
 */
using System;
using UnityEngine;

namespace UI.Popups
{
	public class PopupScript : MonoBehaviour
	{
		[Serializable]
		public class PopupSettings
		{
			public bool dismissable = true;
		}

		public PopupSettings settings = new PopupSettings();

		public event Action OnClose;

		public virtual void Init()
		{
		}

		public virtual void Close()
		{
			UIManager.Instance.PopPopup(gameObject);
			if (OnClose != null) OnClose();
		}
	}
}
