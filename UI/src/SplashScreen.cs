/*
 * The screen shown while DLCManager starts the game: it shows the status, and once the game is
 * ready, a tap-to-continue prompt; a tap on the screen after that sets Tapped.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SplashScreen : MonoBehaviour, IPointerClickHandler
{
	public Text statusText;
	public GameObject tapToContinue;

	public bool Tapped { get; set; }

	void OnEnable()
	{
		tapToContinue.SetActive(false);
	}

	public void UpdateStatus(string status)
	{
		statusText.text = status;
	}

	public void ShowTapToContinue()
	{
		tapToContinue.SetActive(true);
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		if (tapToContinue.activeSelf)
			Tapped = true;
	}
}
