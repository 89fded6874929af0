/*
 * A component that replaces its sibling Text's content with a localized string once, in Start, and
 * then removes itself. When key is empty and localize is set, the label's current text is used as
 * the key.
 */
using UnityEngine;
using UnityCommon.Singleton;
using UnityEngine.UI;

[RequireComponent (typeof(Text))]
[AddComponentMenu("UI/LocalizeSOLVEDEX")]

public class UILocalizeSOLVEDEX : MonoBehaviour
{
	[SOLVEDEXLocalized]
	public string key;

	public bool localize = true;

	void Start()
	{
		Localize();
		Destroy( this );
	}

	public void Localize()
	{
		SOLVEDEXLocalization instance = SingletonBehaviour<SOLVEDEXLocalization>.Instance;
		Text lbl = GetComponent<Text>();

		if (localize && string.IsNullOrEmpty(key) && lbl != null) {
			key = lbl.text;
		}

		// An empty key clears the label; a key with no data comes back unchanged from getString,
		// so the label then shows the key itself.
		string value = string.IsNullOrEmpty(key) ? string.Empty : instance.getString(key);
		if (lbl != null) lbl.text = value;
	}
}
