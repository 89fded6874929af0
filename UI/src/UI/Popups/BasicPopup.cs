/*
 * A message: a title and a description given as localization keys. Its button calls Close.
 */
using UnityEngine.UI;

namespace UI.Popups
{
	public class BasicPopup : PopupScript
	{
		public Text titleText;
		public Text descriptionText;

		public void Init(string title, string description)
		{
			titleText.text = SOLVEDEXLocalization.Instance.getString(title);
			descriptionText.text = SOLVEDEXLocalization.Instance.getString(description);
		}
	}
}
