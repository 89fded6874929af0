/*
 * One fill type's button in the gradient popover. Its icon is the shape filled with the current
 * brush in that fill type, as the drawing nav bar paints its selected brush; a border marks the
 * current fill.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
	public class GradientButton : MonoBehaviour
	{
		public delegate void OnClickDelegate(GradientButton button);
		public event OnClickDelegate OnClick;

		public RawImage icon;
		public Texture2D iconTexture;
		public GameObject selectedBorder;

		private Texture2D fillTexture;

		public DrawingUtils.FillType fillType { get; private set; }

		public bool Selected
		{
			get { return selectedBorder.activeSelf; }
			set { selectedBorder.SetActive(value); }
		}

		public void Init(DrawingUtils.FillType type)
		{
			fillType = type;
		}

		public void UpdateColors(Brush brush)
		{
			if (brush == null)
				return;

			if (fillTexture == null)
			{
				fillTexture = new Texture2D(iconTexture.width, iconTexture.height, TextureFormat.ARGB32, false);
				icon.texture = fillTexture;
			}
			brush.Apply(fillTexture, fillType, iconTexture.GetPixels32(), null, null, fillTexture.width / 2, fillTexture.height / 2);
		}

		public void Click()
		{
			if (OnClick != null)
				OnClick(this);
		}

		void OnDestroy()
		{
			if (fillTexture != null)
				Destroy(fillTexture);
		}
	}
}
