/*
 * Shows a share button for one SocialPlatform. Its icon comes from shareInfo, indexed by the
 * enum's integer value, and PlatformName is the enum's name. Awake caches the Image and applies
 * the current platform, and Init switches to another platform.
 */
using UnityEngine;
using UnityEngine.UI;
using AdvancedInspector;
using System.Collections.Generic;


namespace UI.Menus.Components
{
	[System.Serializable]
	public class ShareButton : MonoBehaviour
	{
		public delegate void OnClickDelegate(ShareButton button);
		public event OnClickDelegate OnClick;

		public string PlatformName { get; private set; }

		public enum SocialPlatform{
			FACEBOOK,
			TWITTER,
			INSTAGRAM,
			EMAIL,
			FACEBOOK_MESSENGER,
			MESSENGER,
			NATIVE
		};
		
		private Image icon;
		private GameObject button;

		public SocialPlatform platform;
		[Collection(EnumType = typeof(SocialPlatform),Sortable = false)]
		public List<ShareInfo> shareInfo = new List<ShareInfo>();

		[System.Serializable]
		public struct ShareInfo
		{
			public Sprite icon;
			[SOLVEDEXLocalized]
			public string textId;
		}

		private void Awake()
		{
			icon = GetComponent<Image>();
			UpdateButton();
		}

		public void Init(SocialPlatform type)
		{
			platform = type;
			UpdateButton();
		}

		public void UpdateButton()
		{
			PlatformName = platform.ToString();
			// The icon is null before Awake, so an earlier Init sets only the name, and Awake
			// applies the sprite later.
			if(icon != null)
			{
				icon.sprite = shareInfo[(int)platform].icon;
			}
		}
		
		public void Click()
		{
			if(OnClick != null){ OnClick(this); }
		}
	}
}
