/*
 * Shown while the game waits (for the store's answer); UIManager opens it and pops it when the last
 * code that asked for it is done. The back key cannot dismiss it.
 */
namespace UI.Popups
{
	public class LoadingPopup : PopupScript
	{
		public override void Init()
		{
			settings.dismissable = false;
		}

		public void Pop()
		{
			Close();
		}
	}
}
