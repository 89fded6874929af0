/*
 * The prefabs of the popups: unlock (a product's offer), loading, a message and the options.
 */
using UI.Popups;
using UnityEngine.UI;

public partial class Scene
{
	partial void Popups()
	{
		UnlockPopup unlock = Message<UnlockPopup>("UnlockPopup");
		unlock.priceText = Child(Button(Child(unlock.transform, "unlock"), unlock.Unlock).transform, "price").AddComponent<Text>();
		popups.Add(unlock.gameObject);
		popups.Add(Child(prefabs, "LoadingPopup").AddComponent<LoadingPopup>().gameObject);
		popups.Add(Message<BasicPopup>("BasicPopup").gameObject);

		OptionsPopup options = Child(prefabs, "OptionsPopup").AddComponent<OptionsPopup>();
		options.versionText = Child(options.transform, "version").AddComponent<Text>();
		Button(Child(options.transform, "close"), options.Close);
		popups.Add(options.gameObject);
	}

	// A popup with a title, a description and a button that closes it.
	T Message<T>(string name) where T : BasicPopup
	{
		T popup = Child(prefabs, name).AddComponent<T>();
		popup.titleText = Child(popup.transform, "title").AddComponent<Text>();
		popup.descriptionText = Child(popup.transform, "description").AddComponent<Text>();
		Button(Child(popup.transform, "close"), popup.Close);
		return popup;
	}
}
