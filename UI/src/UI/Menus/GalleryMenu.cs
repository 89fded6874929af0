/*
 * Builds a scrollable two-column grid of the user's saved drawings, newest first, and gives each
 * one a context bar of actions. LoadDrawings tries to download any missing asset bundle and leaves
 * out drawings whose bundle still isn't loaded, offering a download popup for them. It then
 * creates one button per remaining drawing. A polling coroutine loads the buttons whose corners
 * lie inside the viewport and unloads the others. Each context action logs a metrics event, then
 * opens DrawingMenu or FramingMenu with this menu's state as LastState, or deletes the drawing
 * after a confirmation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UI.Menus.Components;
using UnityCommon;
using DLC;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Util;

namespace UI.Menus {
    public class GalleryMenu : MenuScript {
		public GameObject galleryDrawingPrefab;
		public GameObject groupHeaderPrefab;
		public ScrollRect drawingList;

		/// <summary>
		/// Shared by the button creation in LoadDrawings, the visibility loop in ManageResourcesCo
		/// and the delete action.
		/// </summary>
		List<GalleryDrawingButton> drawingButtons = new List<GalleryDrawingButton>();
		/// <summary>
		/// Kept so that a reload can stop the running visibility loop before starting a new one.
		/// </summary>
		Coroutine resourceManagementCo;

		public override void Init () {
			base.Init ();
			StartCoroutine (LoadDrawings ());
			//fire metrics
			metrics.UnityMetricsManager.LogEvent (Metrics.EventNames.INIT_GALLERY_MENU);
		}

		public IEnumerator LoadDrawings () {
			Utils.DestroyChildren (drawingList.content);

			List<UserDrawing> userDrawings = DrawingManager.Instance.GetAllUserDrawings ();
			// Sorts by lastModified in descending order, so the most recently changed drawing
			// comes first.
			userDrawings = userDrawings.OrderByDescending (x => x.lastModified).ToList ();

			bool missingDLC = false;
			// Runs backwards so that RemoveAt(i) shifts only entries already checked. With three
			// drawings, removing index 2 leaves indices 0 and 1 in place for the next passes.
			for (int i = userDrawings.Count - 1; i >= 0; i--)
			{
				string bundleId = AllData.page(userDrawings[i].pageId).assetBundleId;

				//if not loaded, queue download
				if (!GlobalLookupManager.Instance.IsBundleLoaded (bundleId))
				{
					// Waits for the download attempt to finish, then checks the bundle again
					// below.
					yield return DLCManager.Instance.DownloadBookCo(bundleId);
					
					//if still not loaded, toast/remove, keep data
					if (!GlobalLookupManager.Instance.IsBundleLoaded (bundleId))
					{
						Debug.Log ("Unable to load Asset Bundle: " + bundleId);
						missingDLC = true;
						// Only this local list is trimmed, and the drawing stays with
						// DrawingManager.
						userDrawings.RemoveAt (i);
					}
				}
			}
			if (missingDLC)
			{
				// We had an error loading the DLC asset bundle
				Popups.ConfirmPopup popup = UIManager.Instance.CreatePopup<Popups.ConfirmPopup> ();
				popup.Init ("MISSING_DLC_TITLE", "MISSING_DRAWINGS", "MENU_DOWNLOAD");
				// Confirming starts DLCManager.DownloadCo but does not reload this list.
				popup.OnConfirm += delegate {
					Debug.Log("Initiate DLC");
					StartCoroutine(DLCManager.Instance.DownloadCo());
				};

			}


			GameObject gridholder = new GameObject("grid");
			gridholder.transform.SetParent(drawingList.content, false);
			
			// add in the grid
			var grid = gridholder.AddComponent<GridLayoutGroup>();
			grid.spacing = new Vector2(25,25);
			grid.childAlignment = TextAnchor.MiddleCenter;
			// Forces a layout pass so the new grid's RectTransform has a real width before the
			// cell size is computed.
			Canvas.ForceUpdateCanvases();

			// Leaves room for one gap between two columns. A width of 1000 with spacing 25 and no
			// padding gives totalWidth 975 and square cells of 487.5.
			float totalWidth = grid.GetComponent<RectTransform>().rect.width - grid.spacing.x - grid.padding.left - grid.padding.right;
			int numColumns = 2;
			float cellSize = totalWidth/numColumns;
			grid.cellSize = new Vector2(cellSize, cellSize);
			
			//create buttons
			for (int i = 0; i < userDrawings.Count; i++) {
				GameObject galleryDrawingGO = GameObject.Instantiate (galleryDrawingPrefab);
				galleryDrawingGO.transform.SetParent (gridholder.transform, false);
				GalleryDrawingButton galleryDrawing = galleryDrawingGO.GetComponent<GalleryDrawingButton> ();
				galleryDrawing.Init (userDrawings[i]);
				galleryDrawing.OnClick += drawingItem_OnClick;
				drawingButtons.Add (galleryDrawing);
			}

			// Scrolls the list back to the top after rebuilding it.
			drawingList.verticalNormalizedPosition = 1f;
			if (resourceManagementCo != null)
				StopCoroutine(resourceManagementCo);
			resourceManagementCo = StartCoroutine(ManageResourcesCo());
		}
		
		IEnumerator ManageResourcesCo()
		{
			// Waits for the end of the frame so the grid is laid out before the first visibility
			// check.
			yield return new WaitForEndOfFrame();
			while(true)
			{
				Rect viewportRect = drawingList.viewport.GetComponent<RectTransform> ().rect;
				for (int i = 0; i < drawingButtons.Count; i++)
				{
					RectTransform button = drawingButtons[i].GetComponent<RectTransform> ();
					Vector3[] corners = new Vector3[4];
					// GetWorldCorners fills bottom-left, top-left, top-right, bottom-right in that
					// order. Indices 1 and 3 are the top-left and bottom-right corners, which are
					// mapped into the viewport's local space to compare them with its rect.
					button.GetWorldCorners(corners);
					Vector3 topLeft = drawingList.viewport.transform.InverseTransformPoint(corners[1]);
					Vector3 bottomRight = drawingList.viewport.transform.InverseTransformPoint(corners[3]);
					
					// A button counts as visible when either of those two corners lies inside the
					// viewport rect.
					if(viewportRect.Contains(topLeft) || viewportRect.Contains(bottomRight))
					{
						//this button is visible
						drawingButtons[i].Load();
					}
					else
					{
						drawingButtons[i].Unload();
					}
				}
				// Rechecks visibility about every half second, always at the end of a frame.
				yield return new WaitForSeconds(.5f);
				yield return new WaitForEndOfFrame();
			}
		}
		
		public override void Reset () {
			base.Reset();
			drawingList.verticalNormalizedPosition = 1f;
		}

		void drawingItem_OnClick (GalleryDrawingButton button) {
			//set up context buttons
			List<ContextBar.ContextInfo> contextButtons = new List<ContextBar.ContextInfo> ();
			// Built first but added after Share, so the bar shows Continue, Share, New, Delete.
			ContextBar.ContextInfo newButton = new ContextBar.ContextInfo () {
				name = "BUTTON_NEW", 
				action = ()=> {
					
					//fire metrics
					string eventName = Metrics.EventNames.GALLERY_NEW_PAGE;
					// The last-modified time is sent as a Unix timestamp.
					Dictionary<string, string> attributes = new Dictionary<string, string>() { {"page_id",button.userDrawing.pageId.ToString()}, { "last_modified", Metrics.MetricsManager.ConvertToUnixTimestamp(button.userDrawing.lastModified).ToString() } };
					metrics.UnityMetricsManager.LogEvent (eventName, attributes);

					DrawingMenu drawingmenu = UIManager.Instance.CreateMenu<DrawingMenu> ();
					drawingmenu.LastState = GetState();

					// need to pass in the user index.
					UserDrawing newdrawing = DrawingManager.Instance.CreateUserDrawing(AllData.page(button.userDrawing.pageId));
					drawingmenu.Init (newdrawing);
				}
			};
			contextButtons.Add (new ContextBar.ContextInfo () {
				name = "BUTTON_CONTINUE",
				action = () => {
					//fire metrics
					string eventName = Metrics.EventNames.GALLERY_CONTINUE_PAGE;
					Dictionary<string, string> attributes = new Dictionary<string, string>() { {"page_id",button.userDrawing.pageId.ToString()}, { "last_modified", Metrics.MetricsManager.ConvertToUnixTimestamp(button.userDrawing.lastModified).ToString() } };
					metrics.UnityMetricsManager.LogEvent (eventName, attributes);

					DrawingMenu drawingmenu = UIManager.Instance.CreateMenu<DrawingMenu> ();
					drawingmenu.LastState = GetState();
					drawingmenu.Init (button.userDrawing);
				}
			});
			contextButtons.Add (new ContextBar.ContextInfo () {
				name = "BUTTON_SHARE",
				action = () => {
					//fire metrics
					string eventName = Metrics.EventNames.GALLERY_SHARE_PAGE;
					Dictionary<string, string> attributes = new Dictionary<string, string>() { {"page_id",button.userDrawing.pageId.ToString()}, { "last_modified", Metrics.MetricsManager.ConvertToUnixTimestamp(button.userDrawing.lastModified).ToString() } };
					metrics.UnityMetricsManager.LogEvent (eventName, attributes);

					FramingMenu framingmenu = UIManager.Instance.CreateMenu<FramingMenu> ();
					framingmenu.LastState = GetState();
					// Share opens FramingMenu on the existing drawing.
					framingmenu.Init (button.userDrawing);
				}
			});
			contextButtons.Add (newButton);
			contextButtons.Add (new ContextBar.ContextInfo () {
				name = "BUTTON_DELETE",
				buttonType = ContextBarButton.ButtonType.DANGER,
				action = () => {
					Popups.ConfirmPopup popup = UIManager.Instance.CreatePopup<Popups.ConfirmPopup> ();
					popup.Init ("CONFIRM_DELETE_DRAWING", "CONFIRM_DELETE_DRAWING_DESC", "BUTTON_DELETE");
					popup.OnConfirm += delegate () {
						//fire metrics
						string eventName = Metrics.EventNames.GALLERY_DELETE_PAGE;
						Dictionary<string, string> attributes = new Dictionary<string, string>() { {"page_id",button.userDrawing.pageId.ToString()}, { "last_modified", Metrics.MetricsManager.ConvertToUnixTimestamp(button.userDrawing.lastModified).ToString() } };
						metrics.UnityMetricsManager.LogEvent (eventName, attributes);

						// Removes the drawing from storage, from drawingButtons and from the
						// scene, so the visibility loop no longer touches the button.
						DrawingManager.Instance.DeleteUserDrawing (button.userDrawing);
						drawingButtons.Remove (button);
						Destroy(button.gameObject);
					};
				}
			});
			UIManager.Instance.hud.contextBar.ShowContext (contextButtons.ToArray ());
		}

		
	}
}
