/*
 * A selectable UI button for one DrawingTexture. Selected shows or hides the border, Click raises
 * OnClick with the button itself, and UpdateIcon loads the texture's icon sprite asynchronously on
 * a coroutine run by the passed menu.
 */
using UnityEngine;
using UI.Menus;
using DLC;
using UnityCommon;
using System.Collections;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;

public class TextureButton : MonoBehaviour
{
    public delegate void OnClickDelegate(TextureButton button);
    public event OnClickDelegate OnClick;

    public Image icon;
    public Image border;

    bool selected_ = false;
    public bool Selected
    {
        get { return selected_; }
        set
        {
            selected_ = value;
            border.gameObject.SetActive(selected_);
        }
    }

    public DrawingTexture drawingTexture
    {
        get;
        set;
    }

    /// <summary>
    /// Kept so a later UpdateIcon can stop an earlier load still in progress.
    /// </summary>
    Coroutine updateIconCoroutine;
    public void UpdateIcon(MonoBehaviour menu)
    {
        if (updateIconCoroutine != null)
        {
            // Stopping the old coroutine keeps a slower earlier load from overwriting the icon of
            // a newer request.
            menu.StopCoroutine(updateIconCoroutine);
        }
        // The coroutine runs on the menu rather than on this button, so the same menu must be
        // passed on every call for StopCoroutine to find it.
        updateIconCoroutine = menu.StartCoroutine(UpdateIconCo(menu));
    }
    IEnumerator UpdateIconCo(MonoBehaviour menu)
    {
        var spriteRequest = GlobalLookupManager.Instance.LoadObjectAsync(drawingTexture.iconRef);
        bool waiting = true;
        // The callback only clears the flag; the loop below then waits one frame at a time until
        // that happens.
        spriteRequest.ManagedWait((objref, o) => { waiting = false; });
        while (waiting)
        {
            yield return null;
        }
        // The sprite is read after the wait, so it is assigned even if the result is null.
        icon.sprite = spriteRequest.ResultObject;
    }

    public void Click() 
    {
        if (OnClick != null)
            OnClick(this);
    }
}
