/*
 * Today's page. Showing it unlocks the page for good and marks it viewed in DailyDrawingData. The
 * player goes on with their newest drawing of it (Continue, offered only when there is one) or
 * starts a new one (New); OnContinue says which.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DLC;

namespace UI.Popups
{
	public class DailyDrawingPopup : PopupScript
	{
		public delegate void OnContinueDelegate(bool newDrawing);
		public event OnContinueDelegate OnContinue;

		public RawImage image;
		public GameObject continueButton;

		public ColoringBookPage currentPage { get; private set; }
		public UserDrawing userDrawing { get; private set; }

		public void UpdateDrawing(ColoringBookPage page)
		{
			currentPage = page;
			DailyDrawingData.Instance.UnlockPage(page);
			DailyDrawingData.Instance.SetLastViewedPage(page);

			var drawings = DrawingManager.Instance.GetUserDrawings(page);
			userDrawing = drawings == null ? null : drawings.OrderByDescending(x => x.lastModified).FirstOrDefault();
			continueButton.SetActive(userDrawing != null);
			StartCoroutine(LoadImageCo(page));
		}

		IEnumerator LoadImageCo(ColoringBookPage page)
		{
			var request = GlobalLookupManager.Instance.LoadObjectAsync<Texture>(page.imageRef);
			bool waiting = true;
			request.ManagedWait((objref, o) => waiting = false);
			while (waiting)
				yield return null;

			image.texture = request.ResultObject;
			ResourceHelper.Instance.TrackResource(image.texture);
		}

		public void Continue()
		{
			Finish(false);
		}

		public void New()
		{
			Finish(true);
		}

		private void Finish(bool newDrawing)
		{
			if (OnContinue != null) OnContinue(newDrawing);
			Close();
		}

		private void OnDestroy()
		{
			ResourceHelper.Instance.ReleaseResource(image.texture);
		}
	}
}
