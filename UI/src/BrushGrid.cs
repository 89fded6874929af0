/*
 * Shows one palette's brushes as a grid of buttons, keeps one brush selected and reports it
 * through BrushChanged, and slides and fades the grid when paged left or right. Init builds the
 * buttons and either selects the first brush or, for a locked palette, listens to the purchase
 * handler until that palette's store item is bought. MoveLeft and MoveRight set a target position
 * and Active. Update then eases the position and the grid's CanvasGroup alpha each frame, and
 * afterwards switches the game object to match Active.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityIAP;
using UI.Popups;
using UI.Menus.Components;

public class BrushGrid : MonoBehaviour
{
	public delegate void BrushChangedDelegate(Brush newBrush);
	public delegate void UnlockStateChangedDelegate(BrushGrid grid);
	public delegate void FillChangedDelegate(DrawingUtils.FillType newType);

	public event BrushChangedDelegate BrushChanged;
	public event FillChangedDelegate FillChanged;
	public event UnlockStateChangedDelegate UnlockStateChanged;

	public string Name { get; set; }
	public GridLayoutGroup colorGrid;
	public GameObject brushPrefab;
	public Button premiumButton;

	private Palette palette;
	private List<BrushButton> brushButtons = new List<BrushButton>();
	private Vector3 startPos;
	private Vector3 endPos;

	private const float MOVE_LERP_TIME = 0.4f;
	private const float COLOR_LERP_TIME_IN = 0.3f;
	private const float COLOR_LERP_TIME_OUT = 0.1f;
	private const float PREMIUM_BUTTON_LERP_TIME_OUT = 1.5f;
	private const float BRUSH_GRID_MOVE_OFFSET_X = 800f;
	private bool isTransitioning = false;
	private float curTime = 1f;

	private BrushButton currentButton;
	private bool unlocked_;

	public Palette Palette
	{
		get
		{
			return palette;
		}
	}

	public bool Active { get; set; }

	public bool Unlocked
	{
		get
		{
			return unlocked_;
		}
		set
		{
			// Acts only on a real change, so a repeated value fires no event and leaves the
			// premium button alone. The field starts false, so a first Init of a locked palette
			// leaves the premium button as it was.
			if(unlocked_ != value)
			{
				unlocked_ = value;
				if(UnlockStateChanged != null)
				{
					UnlockStateChanged(this);
				}
				premiumButton.gameObject.SetActive(!unlocked_);
			}
		}
	}

	public void Init(Palette p)
	{
		palette = p;
		Util.Utils.DestroyChildren(colorGrid.transform);

		List<Brush> brushes = p.GetAllBrushes();
		for (int i = 0; i < brushes.Count; i++)
		{
			var go = GameObject.Instantiate(brushPrefab);
			go.transform.SetParent(colorGrid.transform, false);
			go.transform.localScale = Vector3.one;
			var brushButton = go.GetComponent<BrushButton>();
			brushButton.Init(brushes[i]);
			brushButton.OnClick += button_OnClick;
			brushButtons.Add(brushButton);
		}

		Name = string.IsNullOrEmpty(p.title) ? p.name : SOLVEDEXLocalization.Instance.getString(p.title);

		if (!palette.Unlocked())
		{
			Unlocked = false;

			// Removing before adding keeps a single subscription to each event even if Init runs
			// again for a locked palette.
			UnityIAPHandler.Instance.OnPurchaseComplete -= OnPurchaseComplete;
			UnityIAPHandler.Instance.OnPurchaseFail -= OnPurchaseFailed;
			UnityIAPHandler.Instance.OnPurchaseFail += OnPurchaseFailed;
			UnityIAPHandler.Instance.OnPurchaseComplete += OnPurchaseComplete;
		}
		else
		{
			Unlocked = true;
			// Indexes the first button, so an unlocked palette needs at least one brush.
			brushButtons[0].Click(false);
		}
		
	}

	void OnEnable()
	{
		
	}

	void OnDestroy()
	{
		UnityIAPHandler.Instance.OnPurchaseComplete -= OnPurchaseComplete;
		UnityIAPHandler.Instance.OnPurchaseFail -= OnPurchaseFailed;
	}

	public void ShowPremiumPurchasePopup()
	{
		if (isTransitioning) return;
		
		SOLVEDEXDebug.Log("show premium purhcase popup");
		var popup = UIManager.Instance.CreatePopup<UnlockPopup>();
		popup.Init(palette);
	}

	public void OnPurchaseComplete(UnityEngine.Purchasing.PurchaseEventArgs args)
	{
		// Hidden for every reported purchase, whatever product it was.
		UIManager.Instance.HideLoadingPopup("unlockpopup");
		SOLVEDEXDebug.Log("Purhcase Successful");

		// Only want our packs to respond to this because they are non-consumable
		// consumable items are processed elsewhere
		if (palette.storeItemId.CompareTo(args.purchasedProduct.definition.id) == 0)
		{
			// The grid then stops listening, unlocks and selects its first brush.
			UnityIAPHandler.Instance.OnPurchaseComplete -= OnPurchaseComplete;
			UnityIAPHandler.Instance.OnPurchaseFail -= OnPurchaseFailed;
			Unlocked = true;
			brushButtons[0].Click(false);
		}
	}

	public void OnPurchaseFailed(UnityEngine.Purchasing.Product p, string reason)
	{
		UIManager.Instance.HideLoadingPopup("unlockpopup");
	}

	public void SetActive(bool value)
	{
		Active = value;
		// Re-announces the remembered brush when an unlocked grid becomes active. currentButton is
		// set only in button_OnClick, so a button must have been clicked first.
		if (Unlocked && Active && BrushChanged != null)
		{
			BrushChanged(currentButton.Brush);
		}
	}

	void button_OnClick(BrushButton button)
	{
		// A click on the already selected button changes nothing and fires no event.
		if (button.Selected)
		{
			return;
		}

		foreach (var b in brushButtons)
		{
			b.Selected = false;
		}

		button.Selected = true;

		if (BrushChanged != null)
		{
			BrushChanged(button.Brush);
		}

		currentButton = button;
	}

	void Update()
	{
		curTime += Time.deltaTime;

		if (isTransitioning)
		{
			bool transitionComplete = true;
			if (!transform.localPosition.Equals(endPos))
			{
				// Sine ease-out over 0.4 s. At curTime 0.2, t is 0.5 and becomes sin(0.25π) ≈
				// 0.71, so the grid has covered about 71% of the way halfway through.
				float t = Mathf.Clamp(curTime, 0, MOVE_LERP_TIME) / (MOVE_LERP_TIME);
				t = Mathf.Sin(t * Mathf.PI * 0.5f);
				transform.localPosition = Vector3.Lerp(startPos, endPos, t);
				transitionComplete = false;
			}

			var canvasGroup = colorGrid.transform.GetComponent<CanvasGroup>();
			if (Active)
			{
				// Active grids fade in over 0.3 s and inactive ones fade out over 0.1 s; each fade
				// stops once alpha reaches its end value.
				if (canvasGroup.alpha < 1f)
				{
					float t = Mathf.Clamp(curTime, 0, COLOR_LERP_TIME_IN) / (COLOR_LERP_TIME_IN);
					canvasGroup.alpha = !Active
					                	? Mathf.Lerp(1f, 0f, t)
					                	: Mathf.Lerp(0f, 1f, t);
					transitionComplete = false;
				}
			}
			else
			{
				if (canvasGroup.alpha > 0f)
				{
					float t = Mathf.Clamp(curTime, 0, COLOR_LERP_TIME_OUT) / (COLOR_LERP_TIME_OUT);
					canvasGroup.alpha = !Active
					                	? Mathf.Lerp(1f, 0f, t)
					                	: Mathf.Lerp(0f, 1f, t);
					transitionComplete = false;
				}
			}

			// Ends only when the position has reached endPos and the alpha has reached its target.
			isTransitioning = !transitionComplete;

			if (!isTransitioning)
			{
				curTime = 0f;
			}
		}
		else
		{
			// Hides an inactive grid once its slide is done. After that, Update no longer runs
			// until MoveLeft or MoveRight reactivates the object.
			gameObject.SetActive(Active);
		}
	}

	public void MoveLeft(bool active)
	{
		// During a slide, the new move starts from the pending target rather than the current
		// position, so two quick moves end exactly 1600 units away.
		if (isTransitioning)
		{
			startPos = endPos;
			endPos = new Vector3(endPos.x - BRUSH_GRID_MOVE_OFFSET_X, startPos.y, startPos.z);
		}
		else
		{
			startPos = transform.localPosition;
			endPos = new Vector3(startPos.x - BRUSH_GRID_MOVE_OFFSET_X, startPos.y, startPos.z);
		}

		// Reactivated so Update runs; resetting curTime restarts both eases from zero.
		gameObject.SetActive(true);
		curTime = 0f;
		Active = active;
		isTransitioning = true;
	}

	public void MoveRight(bool active)
	{
		if (isTransitioning)
		{
			startPos = endPos;
			endPos = new Vector3(endPos.x + BRUSH_GRID_MOVE_OFFSET_X, startPos.y, startPos.z);
		}
		else
		{
			startPos = transform.localPosition;
			endPos = new Vector3(startPos.x + BRUSH_GRID_MOVE_OFFSET_X, startPos.y, startPos.z);
		}

		gameObject.SetActive(true);
		curTime = 0f;
		Active = active;
		isTransitioning = true;
	}
}
