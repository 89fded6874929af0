/*
 * Menu button components for a drawing app: a highlightable toggle button, brush picker buttons,
 * buttons for saved drawings and library pages, and buttons for library books. Drawing and page
 * buttons follow a fixed order. Init shows a spinner and sets state. Load then fetches the page
 * outline texture asynchronously, registers it with ResourceHelper and adds the user's thumbnail.
 * Unload releases both and shows the spinner again, and OnDestroy calls Unload. Each Click raises
 * OnClick only when a listener is attached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;


using DLC;
using UnityCommon;
using UnityIAP;

using Game;

using UI.Menus.Components;

public class BasicButton : MonoBehaviour {

	/// <summary>
	/// Default highlight colour, used whenever overrideColor is false.
	/// </summary>
	static Color SOLVEDEX_BLUE = new Color(0.32156864f, 0.7254902f, 0.9137255f); //#52B9E9FF

	[System.NonSerialized]
	public Button button;

	public bool overrideColor = false;
	public Color colorOn;
	public Color colorOff;

	public Color iconOn;
	public Color iconOff;
	public Sprite spriteOn;
	public Sprite spriteOff;
	public Image icon;



	bool highlighted_ = false;


	/// <summary>
	/// Caches the Button and applies the unhighlighted look at once, so the initial colours appear
	/// before any Highlighted assignment.
	/// </summary>
	void Awake() {
		button = GetComponent<Button>();
		UpdateState();
	}

	public bool Highlighted {
		get { return highlighted_; }
		set { 
			highlighted_ = value; 
			UpdateState();
		}
	}

	/// <summary>
	/// Recomputes icon tint, background tint and sprite from highlighted_ and overrideColor; each
	/// setter call repaints fully.
	/// </summary>
	void UpdateState() {
		if(icon != null) {
			// Icon and background swap roles. Without override, a highlighted button gets a white
			// icon on a blue background, and an unhighlighted one gets a blue icon on white. With
			// override, the four custom colours take those places.
			icon.color = highlighted_ ? (overrideColor? iconOff : Color.white) : (overrideColor? iconOn : SOLVEDEX_BLUE);
		}
		if(button != null) {
			button.targetGraphic.color = highlighted_ ? (overrideColor ? colorOn : SOLVEDEX_BLUE) : (overrideColor ? colorOff : Color.white);
		}
		// A null sprite leaves the current icon sprite unchanged for that state.
		if(spriteOn != null && highlighted_) {
			icon.sprite = spriteOn;
		}
		if(spriteOff != null && !highlighted_) {
			icon.sprite = spriteOff;
		}
	}
}

namespace UI.Menus.Components
{
	public class BrushButton : MonoBehaviour
	{
		public delegate void OnClickDelegate(BrushButton button);
		public event OnClickDelegate OnClick;

		public Image icon;
		public Image iconActive;

		/// <summary>
		/// Static, so the counter is shared by every brush button and clicks cycle through the
		/// clips in turn; with 3 clips successive clicks play 0, 1, 2, 0.
		/// </summary>
		static int clipIndex = 0;
		public AudioClip[] selectBrushSfx;

		Brush brush;
		public Brush Brush
		{
			get { return brush; }
		}

		bool selected_;
		

		void Awake() {
			Selected = false;
		}

		public void Init(Brush brush) {
			this.brush = brush;
			// Solid brushes tint both icons with their colour and gradient brushes with the
			// gradient's start (t = 0); any other brush type keeps the prefab colours.
			if(brush is BrushSolidColor) {
				BrushSolidColor solidBrush = (BrushSolidColor)brush;
				icon.color = solidBrush.color;
				iconActive.color = icon.color;
			}
			else if(brush is BrushGradientColor) {
				BrushGradientColor gradbrush = (BrushGradientColor)brush;
				icon.color = gradbrush.gradient.Evaluate(0);
				iconActive.color = icon.color;
			}
		}

		/// <summary>
		/// Exactly one of the two icons is visible: the active icon when selected, the plain one
		/// otherwise.
		/// </summary>
		public bool Selected
		{
			get { return selected_; }
			set
			{
				selected_ = value;
				icon.gameObject.SetActive(!selected_);
				iconActive.gameObject.SetActive(selected_);
			}
		}

		/// <summary>
		/// No sound plays if nothing is subscribed, so an unbound button stays silent.
		/// </summary>
		public void Click(bool playSound = true) {
			if(OnClick != null) {
				if(playSound && (selectBrushSfx.Length > 0)) {
					SoundManager.Instance().PlaySound(selectBrushSfx[clipIndex % selectBrushSfx.Length]);
					clipIndex++;
				}
				OnClick(this);
			}
		}

	}
}




namespace UI.Menus.Components
{
	public class GalleryDrawingButton : MonoBehaviour {

		public RawImage 		image;
		public RawImage 		outline;

		public GameObject 		premiumObj;
		public GameObject       timerObj;

		public GameObject 		loadingSpinner;

		public delegate void OnClickDelegate(GalleryDrawingButton button);
		public event OnClickDelegate OnClick;


		public UserDrawing userDrawing { get; set; }
		
		private Texture loadedSprite = null;


		/// <summary>
		/// Only stores the drawing and shows the spinner; nothing is loaded until Load is called.
		/// </summary>
		public void Init(UserDrawing drawing)
		{
			userDrawing = drawing;


			loadingSpinner.gameObject.SetActive(true);

			UpdateLockedState();
		}


		void UpdateLockedState() {
			premiumObj.gameObject.SetActive(false);
			timerObj.gameObject.SetActive(false);
		}
		
		/// <summary>
		/// Waits for the ManagedWait callback by polling a local flag once per frame, then fills
		/// the outline and, for saved drawings, the thumbnail.
		/// </summary>
		IEnumerator InitCo()
		{
			GlobalLookupManager.ObjLoadRequest<Texture> spriteRequest = GlobalLookupManager.Instance.LoadObjectAsync<Texture>(AllData.page(userDrawing.pageId).imageRef);
			bool waiting = true;
			spriteRequest.ManagedWait(delegate(ObjectRef<Texture> objref, Texture o) 
			{
				waiting = false;
			});
			while(waiting) {
				yield return null;
			}

			this.loadedSprite = spriteRequest.ResultObject;
			this.outline.texture = this.loadedSprite;

			// Tracked here so Unload can release the same texture through ResourceHelper.
			ResourceHelper.Instance.TrackResource(this.loadedSprite);


			// A drawing without a save path has no thumbnail, so only the outline is shown. A
			// cached thumbnail is reused rather than reloaded.
			if(userDrawing.savePath != null) {

				if(userDrawing.thumbnail == null) {
					yield return StartCoroutine(userDrawing.LoadThumbnailAsync());
				}
				
				image.texture = userDrawing.thumbnail;
			}
			loadingSpinner.gameObject.SetActive(false);
		}

		/// <summary>
		/// loadedSprite acts as the loaded flag; once a load completes, further calls do nothing
		/// until Unload clears it.
		/// </summary>
		public void Load() {
			if(this.loadedSprite == null) {
				StartCoroutine(InitCo());
			}
		}

		/// <summary>
		/// Returns true only if something was released. The spinner is restored so the button looks
		/// unloaded until the next Load.
		/// </summary>
		public bool Unload() {
			if(this.loadedSprite != null) {
				image.texture = null;
				outline.texture = null;
				ResourceHelper.Instance.ReleaseResource(this.loadedSprite);
				this.loadedSprite = null;
				userDrawing.UnloadThumbnail();

				loadingSpinner.gameObject.SetActive(true);
				return true;
			}
			else
				return false;
		}

		void OnDestroy() {
			Unload();
		}

		public void Click() {
			if(OnClick != null) {
				OnClick(this);
			}
		}
	}

	public class LibraryDrawingButton : MonoBehaviour
	{
		public delegate void OnClickDelegate(LibraryDrawingButton button);
		public event OnClickDelegate OnClick;

		public RawImage 		image;
		public RawImage 		outline;

		public GameObject 		premiumObj;
		public GameObject       timerObj;
		public GameObject 		dropShadow;

		public Image 			border;

		public GameObject 		loadingSpinner;

		public Color unlockedColor;
		public Color lockedColor;

		public ColoringBookGroup group { get; set; }
		public ColoringBookPage page { get; set; }
		public UserDrawing userDrawing { get; set; }

		
		private Texture loadedSprite = null;


		/// <summary>
		/// Picks the most recently modified drawing of the page; if the page has none, userDrawing
		/// keeps its current value.
		/// </summary>
		public void Init(ColoringBookPage page, ColoringBookGroup group = null)
		{
			this.group = group;
			this.page  = page;

			loadingSpinner.gameObject.SetActive(true);

			var drawings = DrawingManager.Instance.GetUserDrawings(page);
			if(drawings != null)
			{
				if(drawings.Count > 0)
					userDrawing = drawings.OrderByDescending(x => x.lastModified).FirstOrDefault();
			}

			UpdateLockedState();

			// Only buttons in a locked group listen for purchases. Removing before adding keeps a
			// single subscription when Init runs again on the same button.
			if (group != null && !group.Unlocked()) {
				UnityIAPHandler.Instance.OnPurchaseComplete -= OnPurchaseComplete;
				UnityIAPHandler.Instance.OnPurchaseComplete += OnPurchaseComplete;
			}


		}


		void UpdateLockedState() {
			premiumObj.gameObject.SetActive(false);
			timerObj.gameObject.SetActive (false);

			// FREE, UNLOCKED and PURCHASED show the outline at full opacity with shadow and
			// unlocked border. PREMIUM dims it to 0.45, shows the premium badge and hides the
			// shadow. A zero duration makes CrossFadeAlpha apply at once.
			switch(page.GetState()) {
			case ColoringBookPage.PageState.FREE:
			case ColoringBookPage.PageState.UNLOCKED:
			case ColoringBookPage.PageState.PURCHASED:
				outline.CrossFadeAlpha (1f, 0, false);
				premiumObj.gameObject.SetActive (false);
				timerObj.gameObject.SetActive (false);
				dropShadow.gameObject.SetActive (true);
					border.color = unlockedColor;
				break;

			case ColoringBookPage.PageState.PREMIUM:
				outline.CrossFadeAlpha (0.45f, 0, false);
				premiumObj.gameObject.SetActive (true);
				dropShadow.gameObject.SetActive (false);
					border.color = lockedColor;
				break;
			}
		}
		
		IEnumerator InitCo()
		{
			GlobalLookupManager.ObjLoadRequest<Texture> spriteRequest = GlobalLookupManager.Instance.LoadObjectAsync<Texture>(page.imageRef);
			bool waiting = true;
			spriteRequest.ManagedWait(delegate(ObjectRef<Texture> objref, Texture o) 
			{
				waiting = false;
			});
			while(waiting) {
				yield return null;
			}

			this.loadedSprite = spriteRequest.ResultObject;
			this.outline.texture = this.loadedSprite;

			ResourceHelper.Instance.TrackResource(this.loadedSprite);


			// Pages never drawn by the user have no userDrawing, so only the outline is loaded.
			if(userDrawing != null)
			{
				if(userDrawing.savePath != null) {

					if(userDrawing.thumbnail == null) {
						yield return StartCoroutine(userDrawing.LoadThumbnailAsync());
					}
				
					image.texture = userDrawing.thumbnail;
				}
			}	
			loadingSpinner.gameObject.SetActive(false);
		}


		/// <summary>
		/// Uses the same three states that UpdateLockedState draws as unlocked.
		/// </summary>
		public bool IsUnlocked() {
			var pageState = page.GetState();
			return pageState == ColoringBookPage.PageState.FREE || pageState == ColoringBookPage.PageState.PURCHASED || pageState == ColoringBookPage.PageState.UNLOCKED;
		}

		public void Load() {
			if(this.loadedSprite == null) {
				StartCoroutine(InitCo());
			}
		}

		public bool Unload() {
			if(this.loadedSprite != null) {
				image.texture = null;
				outline.texture = null;
				ResourceHelper.Instance.ReleaseResource(this.loadedSprite);
				this.loadedSprite = null;
				if(userDrawing != null) 
				{
					userDrawing.UnloadThumbnail();
				}

				loadingSpinner.gameObject.SetActive(true);
				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// Detaches from the singleton IAP event so a destroyed button no longer receives purchase
		/// callbacks.
		/// </summary>
		void OnDestroy() {
			UnityIAPHandler.Instance.OnPurchaseComplete -= OnPurchaseComplete;
			Unload();
		}

		public void Click() {
			if(OnClick != null) {
				OnClick(this);
			}
		}

		/// <summary>
		/// Any completed purchase triggers a refresh; the page state is re-read instead of
		/// inspecting which product was bought.
		/// </summary>
		public void OnPurchaseComplete (PurchaseEventArgs args)
		{
			SOLVEDEXDebug.Log ("Drawing Button Purhcase Successful");
			UpdateLockedState ();
		}


	}





	public class LibraryItemButton : MonoBehaviour
	{
		public delegate void OnClickDelegate(LibraryItemButton button);
		public event OnClickDelegate OnClick;

		public Text         label;
		public Image 		icon;
		
		/// <summary>
		/// The label shows the localized title, falling back to the raw book name when no title is
		/// set; the icon arrives later from the coroutine.
		/// </summary>
		public virtual void Init(ColoringBook book)
		{
			this.book = book;

			label.text = string.IsNullOrEmpty(book.title) ? book.name : SOLVEDEXLocalization.Instance.getString(book.title);

			StartCoroutine (SetIcon (book));

		}

		/// <summary>
		/// The sprite is assigned inside the load callback, so the loop only keeps the coroutine
		/// alive until that happens.
		/// </summary>
		IEnumerator SetIcon(ColoringBook book) {
			GlobalLookupManager.ObjLoadRequest<Sprite> spriteRequest = GlobalLookupManager.Instance.LoadObjectAsync<Sprite>(book.iconRef);
			bool waiting = true;
			spriteRequest.ManagedWait(delegate(ObjectRef<Sprite> objref, Sprite o) 
			                          
			                          {
				                        waiting = false;
				                        icon.sprite = o;
			                          });
			while(waiting) {
				yield return null;
			}
		}

		public ColoringBook book { get; set; }

		public void Click() {
			if(OnClick != null) {
				OnClick(this);
			}
		}
	}


	/// <summary>
	/// Runs the base label and icon setup first, then tints the background with the book's accent
	/// colour.
	/// </summary>
	public class LibraryEventItemButton : LibraryItemButton
	{
		public Image background;

		public override void Init(ColoringBook book)
		{
			base.Init(book);

			background.color = book.accentColor;
		}
	}

	/// <summary>
	/// Same setup as the event variant: base initialisation, then an accent-coloured background.
	/// </summary>
	public class LibraryFeaturedItemButton : LibraryItemButton
	{

		public Image background;

		public override void Init(ColoringBook book)
		{
			base.Init(book);
			
			background.color = book.accentColor;
		}

	}
}
