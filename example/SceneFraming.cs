/*
 * The framing menu's prefab with the drawing renderer that it copies, and the HUD's framing nav
 * bar: its tabs, the frame and texture buttons with their next and previous buttons, and the share
 * buttons. The scene also holds NativeShare, whose object the device's answers find by name.
 */
using System;
using System.Linq;
using UI.Menus;
using UI.Menus.Components;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public partial class Scene
{
	/// <summary>
	/// This runs from the constructor after hud.framingNavBar has been made there, inactive.
	/// Everything added here therefore sits under the inactive prefabs holder with the rest of the
	/// HUD prefab, and nothing here wakes while the scene is being built.
	/// </summary>
	partial void Framing()
	{
		FramingMenu menu = Child(prefabs, "FramingMenu").AddComponent<FramingMenu>();
		menu.title = "BUTTON_SHARE";
		menu.image = Child(menu.transform, "image").AddComponent<RawImage>();
		// The renderer is a separate prefab under prefabs, not a child of the menu, so the menu
		// reaches it only through drawingRendererPrefab.
		DrawingRenderer renderer = Child(prefabs, "DrawingRenderer").AddComponent<DrawingRenderer>();
		renderer.image = Child(renderer.transform, "image").AddComponent<RawImage>();
		renderer.outlineImage = Child(renderer.transform, "outline").AddComponent<RawImage>();
		renderer.frame = Child(renderer.transform, "frame").AddComponent<Image>();
		menu.drawingRendererPrefab = renderer.gameObject;
		// The order of adds to menus is the order of ui.menus, which the constructor copies from
		// this list once every builder has run.
		menus.Add(menu.gameObject);

		FramingNavBar nav = hud.framingNavBar;
		// Each tab is a child of the bar that carries a Button, its Image and a BasicButton, and a
		// tap calls the matching Show method of the bar.
		nav.framesButton = Tab(nav.transform, "frames", nav.ShowFrames);
		nav.texturesButton = Tab(nav.transform, "textures", nav.ShowTextures);
		nav.linesButton = Tab(nav.transform, "lines", nav.ShowLines);
		nav.shareButton = Tab(nav.transform, "share", nav.ShowSharingOptions);
		nav.frameTab = Child(nav.transform, "frameTab");
		Button(Child(nav.frameTab.transform, "previous"), nav.PrevFrame);
		Button(Child(nav.frameTab.transform, "next"), nav.NextFrame);
		nav.frameButtonGrid = Rect(nav.frameTab.transform, "frames");
		nav.textureTab = Child(nav.transform, "textureTab");
		Button(Child(nav.textureTab.transform, "previous"), nav.PrevTexture);
		Button(Child(nav.textureTab.transform, "next"), nav.NextTexture);
		nav.textureButtonGrid = Rect(nav.textureTab.transform, "textures");
		// The lines tab gets its object only, with no previous or next buttons and no grid, unlike
		// the frame and texture tabs.
		nav.lineTab = Child(nav.transform, "lineTab");
		nav.shareTab = Child(nav.transform, "shareTab");
		nav.shareButtonGrid = Child(nav.shareTab.transform, "buttons").AddComponent<GridLayoutGroup>();

		// Frame and texture buttons are built alike: the click is wired on the prefab's root,
		// which also gets the Image that Button adds, and the icon and border are child Images.
		FrameButton frame = Child(prefabs, "FrameButton").AddComponent<FrameButton>();
		frame.icon = Child(Button(frame.gameObject, frame.Click).transform, "icon").AddComponent<Image>();
		frame.border = Child(frame.transform, "border").AddComponent<Image>();
		nav.frameButton = frame.gameObject;
		TextureButton texture = Child(prefabs, "TextureButton").AddComponent<TextureButton>();
		texture.icon = Child(Button(texture.gameObject, texture.Click).transform, "icon").AddComponent<Image>();
		texture.border = Child(texture.transform, "border").AddComponent<Image>();
		nav.textureButton = texture.gameObject;

		// one entry per platform, in the order of SocialPlatform
		ShareButton share = Child(prefabs, "ShareButton").AddComponent<ShareButton>();
		Button(share.gameObject, share.Click);
		// The count comes from Enum.GetNames, so it counts names, not distinct values: an enum of
		// three names gives three entries, each with textId "SHARE_SUBJECT".
		share.shareInfo = Enumerable.Repeat(new ShareButton.ShareInfo { textId = "SHARE_SUBJECT" }, Enum.GetNames(typeof(ShareButton.SocialPlatform)).Length).ToList();
		nav.shareBtnPrefab = share.gameObject;

		// This goes under the start component's object, not under prefabs, so it wakes when the
		// constructor activates that object and keeps the name "NativeShare".
		Child(start.transform, "NativeShare").AddComponent<NativeShare>();
	}

	/// <summary>
	/// This returns the BasicButton, which sits on the same child as the Button and Image that
	/// Button() added.
	/// </summary>
	static BasicButton Tab(Transform nav, string name, UnityAction show)
	{
		return Button(Child(nav, name), show).gameObject.AddComponent<BasicButton>();
	}
}
