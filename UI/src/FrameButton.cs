/*
 * Drives a selectable button for a drawing frame. Selected shows or hides the border, Click
 * forwards to OnClick subscribers, and UpdateIcon loads the frame's icon sprite on a coroutine run
 * by the passed-in MonoBehaviour. drawingFrame must be set before UpdateIcon.
 */
using DLC;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class FrameButton : MonoBehaviour {

	public Image icon;
	public Image border;

	private bool selected_;

	public delegate void OnClickDelegate(FrameButton button);
	public event OnClickDelegate OnClick;

	public bool Selected 
	{ 
		get
		{
			return selected_; 
		}
		set
		{
			selected_ = value;
			border.gameObject.SetActive(selected_);
		}
	}

	public DrawingFrame drawingFrame {get;set;}

	private Coroutine updateIconCoroutine;
	private MonoBehaviour updateIconOwner;

	public void UpdateIcon(MonoBehaviour menu)
	{
		// Stops the earlier load so a slower earlier request cannot overwrite a newer icon; the
		// owner is kept because StopCoroutine must be called on the MonoBehaviour that started it.
		if(updateIconCoroutine != null && updateIconOwner != null)
		{
			updateIconOwner.StopCoroutine(updateIconCoroutine);
		}

		updateIconOwner = menu;
		updateIconCoroutine = menu.StartCoroutine(UpdateIconCo(menu));
	}

	private IEnumerator UpdateIconCo(MonoBehaviour menu)
	{
		GlobalLookupManager.ObjLoadRequest<Sprite> spriteRequest = GlobalLookupManager.Instance.LoadObjectAsync(drawingFrame.iconRef);

        // Wait for load
        bool waiting = true;
        spriteRequest.ManagedWait ((ObjectRef<Sprite> objref, Sprite o) =>
                              {
                                  waiting = false;
                              });
        while (waiting)
        {
            yield return null;
        }

        icon.sprite = spriteRequest.ResultObject;
	}

	public void Click()
	{
		// The event is null when it has no subscribers.
		if(OnClick != null)
		{
			OnClick(this);
		}
	}
}
