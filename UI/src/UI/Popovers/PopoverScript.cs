/*
 * Base of the popovers: small panels that a nav bar shows over itself and hides again.
 */
using UnityEngine;

namespace UI.Popovers
{
	public class PopoverScript : MonoBehaviour
	{
		public virtual void Open()
		{
			gameObject.SetActive(true);
		}

		public virtual void Close()
		{
			gameObject.SetActive(false);
		}
	}
}
