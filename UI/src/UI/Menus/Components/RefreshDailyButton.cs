/*
 * Shown in the daily book when a new daily page is out; a click reloads the book.
 */
using UnityEngine;

namespace UI.Menus.Components
{
	public class RefreshDailyButton : MonoBehaviour
	{
		public delegate void OnClickDelegate(RefreshDailyButton button);
		public event OnClickDelegate OnClick;

		public void Click()
		{
			if (OnClick != null)
				OnClick(this);
		}
	}
}
