/*
 * The options opened from the HUD: it shows the client's version and content revision.
 */
using UnityEngine.UI;

namespace UI.Popups
{
	public class OptionsPopup : PopupScript
	{
		public Text versionText;

		public override void Init()
		{
			versionText.text = ClientVersion.GetClientVersionString() + " (" + ClientVersion.Revision + ")";
		}
	}
}
