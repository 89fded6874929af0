using AdvancedInspector;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
[AdvancedInspector]
public class IndirectLayoutElement : MonoBehaviour {
	RectTransform self;
	RectTransform other;

    [Inspect]
    public LayoutElement layoutElement;

    [Inspect]
    public Vector2 positionOffset;

	/// <summary>
	/// Prevents the target layout elements Graphic component from visualizing when the game runs.
	/// </summary>
	void Awake()
	{
		if (Application.isPlaying && layoutElement != null)
		{
			Graphic graphic = layoutElement.GetComponent<Graphic>();
			if (graphic != null)
				graphic.enabled = false;
		}
	}

	/// <summary>
	/// Initializes the component with the target reference.
	/// </summary>
	void Start()
	{
		if (layoutElement != null)
		{
			self = gameObject.GetComponent<RectTransform>();
			other = layoutElement.GetComponent<RectTransform>();
			Update();
		}
	}
	
	/// <summary>
	/// Updates the position of the RectTransform when any values change.
	/// </summary>
	void Update()
	{
		if (layoutElement == null)
			return;

		// a target given after Start has its references taken here, once
		if (other == null)
		{
			self = gameObject.GetComponent<RectTransform>();
			other = layoutElement.GetComponent<RectTransform>();
		}
		Canvas.ForceUpdateCanvases();

		UpdateLayout();
	}

    private void UpdateLayout()
    {
        self.pivot = other.pivot;
        self.anchorMin = other.anchorMin;
        self.anchorMax = other.anchorMax;
        self.anchoredPosition = other.anchoredPosition;
        self.offsetMin = other.offsetMin;
        self.offsetMax = other.offsetMax;

        Vector3 localPosition = self.transform.localPosition;
        localPosition += (Vector3)positionOffset;
        self.transform.localPosition = localPosition;

        self.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, other.rect.width);
        self.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, other.rect.height);
    }

    /// <summary>
    /// Toggles the visibility of the target layout elment without requiring a rebuild of the layout.
    /// </summary>
    void OnEnable()
	{
		if (layoutElement != null)
			layoutElement.gameObject.SetActive(true);
    }

    void OnDisable()
	{
		if (layoutElement != null)
			layoutElement.gameObject.SetActive(false);
	}
}
