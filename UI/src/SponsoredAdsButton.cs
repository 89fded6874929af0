/*
 * Shows one native ad as a button, with a rotating spinner while it waits for the ad and downloads
 * its images. Init supplies the ad, possibly after Start has already begun the display coroutine,
 * which polls until the ad arrives. The coroutine picks the large-image layout when a main image
 * exists and the icon layout otherwise, sizes the images to their cells and fills in the decoded
 * texts. It completes only once: liveContent marks the display as done, so later enables do
 * nothing.
 */
using System;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using System.Collections;
using UnityIAP;
using ads;

public class SponsoredAdsButton : MonoBehaviour
{
	public AdsContent mainContent;
	public AdsContent iconContent;
	public GameObject spiral;
	public RectTransform filter;
	private NativeAd nativeAd;
	private Coroutine displayCoroutine;
	private AdsContent liveContent;
	/// <summary>
	/// Spinner speed in degrees per second.
	/// </summary>
	private const float ROTATION_SPEED = 180.0f;

	public void Init (NativeAd nativeAd)
	{
		this.nativeAd = nativeAd;
	}

	void Start ()
	{
		displayCoroutine = StartCoroutine (DisplayAdData ());
	}

	/// <summary>
	/// On the first enable this runs before Start while the field is still null. Only a display
	/// left unfinished is restarted, and it restarts from the beginning.
	/// </summary>
	void OnEnable ()
	{
		if (displayCoroutine != null) {
			StopCoroutine (displayCoroutine);
			displayCoroutine = StartCoroutine (DisplayAdData ());
		}
	}

	IEnumerator DisplayAdData ()
	{
		if (liveContent == null) {

			if (mainContent != null) {
				mainContent.gameObject.SetActive (false);
			}

			if (iconContent != null) {
				iconContent.gameObject.SetActive (false);
			}

			spiral.SetActive (true);

			// The icon layout is the default; it is swapped for mainContent only when a main image
			// will be downloaded.
			AdsContent content = iconContent;
			while (nativeAd == null) {
				yield return null;

				spiral.transform.Rotate (Vector3.back, ROTATION_SPEED * Time.deltaTime);
			}
			string mainPath = nativeAd.mainImagePath;
			WWW wwwMain = null;
			if (!string.IsNullOrEmpty (mainPath) && mainContent != null) {
				wwwMain = new WWW (mainPath);
				content = mainContent;
			}
			string iconPath = nativeAd.iconImagePath;
			WWW wwwIcon = null;
			// Both downloads start before either is awaited, so they run in parallel.
			if (!string.IsNullOrEmpty (iconPath)) {
				wwwIcon = new WWW (iconPath);
			}
			if (wwwMain != null) {
				while (!wwwMain.isDone) {
					yield return null;

					spiral.transform.Rotate (Vector3.back, ROTATION_SPEED * Time.deltaTime);
				}
				yield return wwwMain;
				// The 2x2 size is a placeholder; LoadImage resizes the texture to the image data
				// it decodes.
				Texture2D tex = new Texture2D (2, 2);
                tex.LoadImage(nativeAd.mainImageData);
                content.mainImage.texture = tex;

				// Height is capped at the cell height and width keeps the aspect ratio. For
				// example, a 1200x628 image in a 300-high cell becomes 300 high and about 573
				// wide.
				float cellHeight = filter.rect.height;
				float height = Mathf.Min(cellHeight, content.mainImage.texture.height);
				float width = content.mainImage.texture.width * (height / content.mainImage.texture.height);
				content.mainImage.transform.GetComponent<RectTransform>().sizeDelta = new Vector2 (width, height);

				// Resizeing sponsored_filter
				SetWidth(width);
			}
			if (wwwIcon != null) {
				while (!wwwIcon.isDone) {
					yield return null;
					
					spiral.transform.Rotate (Vector3.back, ROTATION_SPEED *  Time.deltaTime);
				}
				yield return wwwIcon;
				Texture2D tex = new Texture2D (2, 2);
                tex.LoadImage(nativeAd.iconImageData);
                content.iconImage.texture = tex;


				// The icon is fitted to its parent's height, or to its own height if that is
				// smaller, with the width keeping the aspect ratio.
				RectTransform sizingContent = content.iconImage.transform.GetComponent<RectTransform> ();
				float cellHeight = sizingContent.parent.GetComponent<RectTransform>().rect.height;
				float height = Mathf.Min(cellHeight, content.iconImage.texture.height);
				float width = content.iconImage.texture.width * (height / content.iconImage.texture.height);
				sizingContent.sizeDelta = new Vector2 (width, height);

			}
			content.title.text = DecodeHtmlChars (nativeAd.title);
			content.description.text = DecodeHtmlChars (nativeAd.description);
			content.callToActionText.text = DecodeHtmlChars (nativeAd.action);
			content.gameObject.SetActive (true);
			spiral.SetActive (false);

			liveContent = content;

		}
		// Clearing the handle marks the display as finished, so OnEnable will not restart it.
		displayCoroutine = null;
	}

	/// <summary>
	/// Shrinks the filter symmetrically to the given width. For example, an 800-wide filter and a
	/// width of 573 give 227 of padding, so each edge moves inward by 113.5.
	/// </summary>
	void SetWidth (float width)
	{
		float filterWidth = filter.rect.width;
		float padding = filterWidth - width;

		filter.offsetMin += Vector2.right * (padding / 2.0f);
		filter.offsetMax += Vector2.left * (padding / 2.0f);
	}


	/// <summary>
	/// Wraps this button in a new "Ads Space" holder under parent, stretches the button over the
	/// holder and extends its right edge by width. A second empty holder with the same name is then
	/// added under parent.
	/// </summary>
	public void SetParent (Transform parent, float width)
	{
		GameObject parentGo = new GameObject ();
		parentGo.name = "Ads Space";
		parentGo.transform.SetParent(parent, false);
		parentGo.AddComponent<RectTransform>();
		transform.SetParent (parentGo.transform, false);

        RectTransform thisTransform = (RectTransform)transform;
        thisTransform.anchorMin = Vector2.zero;
        thisTransform.anchorMax = Vector2.one;
        thisTransform.offsetMin = Vector2.zero;
        thisTransform.offsetMax = new Vector2(width, 0.0f);

		parentGo = new GameObject ();
		parentGo.name = "Ads Space";
		parentGo.transform.SetParent (parent, false);
		parentGo.AddComponent<RectTransform> ();

	}

	/// <summary>
	/// Reports the click only after an ad has been supplied through Init.
	/// </summary>
	public void AdClicked ()
	{
		if (nativeAd != null) {
			nativeAd.reportClick ();
		}
	}

	public void SponsoredLink ()
	{
		Application.OpenURL ("https://m.facebook.com/ads/ad_choices");
	}

	/// <summary>
	/// Replaces hexadecimal character references. For example, "Caf&amp;#xe9; time" splits into
	/// "Caf" and "e9; time"; the second part becomes "é time", giving "Café time". Text before the
	/// first reference is left untouched.
	/// </summary>
	private String DecodeHtmlChars (String source)
	{
		String[] parts = source.Split (new string[] { "&#x" }, StringSplitOptions.None);

		for (int i = 1; i < parts.Length; ++i) {
			int index = parts [i].IndexOf (';');
			if (index < 0) continue;
			string prefix = parts [i].Substring (0, index);
			try {
				int code = Convert.ToInt32 (prefix, 16);
				parts [i] = (char)code + parts [i].Substring (index + 1);
			} catch (Exception) {
				// Ignore characters that can't be encoded
			}
		}

		return string.Join (String.Empty, parts);
	}

}
