/*
 * The game's scene as the Unity editor would hold it, built in code: the start component with the
 * managers, UIManager with its panels and the splash screen, and the prefabs of the HUD, the menus
 * and the popups (under an inactive holder, so only their copies wake). Only the fields that the
 * game reads are set; buttons are wired as the editor wires them. Each area builds its prefabs in
 * its own file (SceneLibrary.cs ...) through the partial methods below, before the scene wakes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UI.Popups;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public partial class Scene
{
	public static readonly string Repo = RepoOf();

	public readonly Transform prefabs;
	public readonly UIManager ui;
	public readonly SplashScreen splash;
	public readonly GameStart start;
	public readonly HUD hud; // the prefab; UIManager makes the HUD from it at StartupComplete
	public readonly List<GameObject> menus = new List<GameObject>(), popups = new List<GameObject>();
	// every status that the splash screen showed
	public readonly List<string> statuses = new List<string>();
	static Action<Text> watch;

	partial void Drawing();
	partial void Gallery();
	partial void Framing();
	partial void Store();
	partial void Popups();

	// Points the engine at content that SampleContent built and at the player's save folder.
	public static void Use(string content, string saves)
	{
		Engine.SetPaths(Path.Combine(content, "app"), saves);
		Engine.WebRoot = Path.Combine(content, "web");
		Engine.CacheRoot = Path.Combine(saves, "cache");
		Engine.SetResourcesPath(Path.Combine(Repo, "UI", "Resources"));
	}

	// Loads the scene; the game starts at the next frame.
	public static Scene Load()
	{
		return new Scene();
	}

	Scene()
	{
		prefabs = new GameObject("prefabs").transform;
		prefabs.gameObject.SetActive(false);

		GameObject game = new GameObject("game");
		game.SetActive(false);
		SOLVEDEXLocalization localization = game.AddComponent<SOLVEDEXLocalization>();
		localization.localization = new SOLVEDEXLocalizerConfigRef { guid = SampleContent.LocalizationGuid };
		// the app carries the strings of the startup in each language that it ships; the others come with the content
		localization.preloaded = Localizer(Directory.GetFiles(Path.Combine(Application.dataPath, "Localization"), "*.strings"));
		game.AddComponent<DLCManager>();
		game.AddComponent<AdDataRequester>();
		game.AddComponent<AdSupport>();
		new GameObject("UnityAdManager").AddComponent<ads.UnityAdManager>();
		start = game.AddComponent<GameStart>();
		start.allDataRef = new AllDataRef { guid = SampleContent.AllDataGuid };

		GameObject root = new GameObject("ui");
		root.SetActive(false);
		ui = root.AddComponent<UIManager>();
		splash = Child(root.transform, "splash").AddComponent<SplashScreen>();
		ui.splashScreenPanel = (RectTransform)splash.transform;
		splash.statusText = Child(splash.transform, "status").AddComponent<Text>();
		splash.tapToContinue = Child(splash.transform, "tapToContinue");
		ui.hudPanel = Rect(root.transform, "hud");
		ui.popupsPanel = Rect(root.transform, "popups");
		ui.popupHolder = Rect(ui.popupsPanel, "holder");

		hud = Child(prefabs, "HUD").AddComponent<HUD>();
		typeof(UIManager).GetField("hudPrefab", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(ui, hud.gameObject);
		hud.title = Child(hud.transform, "title").AddComponent<Text>();
		FontProperties titleFont = ScriptableObject.CreateInstance<FontProperties>();
		titleFont.fontSize = 56;
		titleFont.color = Color.white;
		hud.title.gameObject.AddComponent<UIFontProperties>().fontProperties = titleFont;
		hud.menuHolder = Rect(hud.transform, "menus");
		hud.header = Spacer("header");
		hud.footer = Spacer("footer");
		hud.backButton = Button(Child(hud.transform, "back"), hud.Back).gameObject;
		hud.optionsButton = Button(Child(hud.transform, "options"), hud.OpenOptionsMenu).gameObject;
		hud.shareButton = Button(Child(hud.transform, "share"), hud.OpenShareMenu).gameObject;
		hud.contextBar = Child(hud.transform, "contextBar").AddComponent<ContextBar>();
		hud.contextBar.contentRect = Rect(hud.contextBar.transform, "content");
		ContextBarButton contextButton = Child(prefabs, "ContextBarButton").AddComponent<ContextBarButton>();
		contextButton.label = Child(contextButton.transform, "label").AddComponent<Text>();
		contextButton.buttonColors = new[] { Color.black, Color.red };
		hud.contextBar.contextBarButtonPrefab = Button(contextButton.gameObject, contextButton.Click).gameObject;
		NavBar nav = hud.navBar = Child(hud.transform, "navBar").AddComponent<NavBar>();
		nav.libraryButton = Button(Child(nav.transform, "library"), nav.OpenLibraryMenu).gameObject.AddComponent<BasicButton>();
		nav.galleryButton = Button(Child(nav.transform, "gallery"), nav.OpenGalleryMenu).gameObject.AddComponent<BasicButton>();
		Child(nav.libraryButton.transform, "label").AddComponent<UILocalizeSOLVEDEX>().key = "MENU_LIBRARY";
		Child(nav.galleryButton.transform, "label").AddComponent<UILocalizeSOLVEDEX>().key = "MENU_GALLERY";
		nav.dailyDrawingButton = Button(Child(nav.transform, "daily"), nav.OpenDailyMenu).gameObject.AddComponent<BasicButton>();
		nav.dailyDrawingNotification = Child(nav.transform, "newPage");
		Button(Child(nav.transform, "options"), nav.OpenOptionsMenu);
		// the other bars wait, inactive, for their menus; the footer takes the height of the bar shown
		hud.drawingNavBar = Child(hud.transform, "drawingNavBar", false).AddComponent<DrawingNavBar>();
		hud.framingNavBar = Child(hud.transform, "framingNavBar", false).AddComponent<FramingNavBar>();
		foreach ((Component bar, float height) in new (Component, float)[] { (nav, 160), (hud.drawingNavBar, 300), (hud.framingNavBar, 260) })
			((RectTransform)bar.transform).sizeDelta = new Vector2(1080, height);

		// the question that DLCManager asks when the client is too old
		ConfirmPopup confirm = Child(prefabs, "ConfirmPopup").AddComponent<ConfirmPopup>();
		confirm.titleText = Child(confirm.transform, "title").AddComponent<Text>();
		confirm.descriptionText = Child(confirm.transform, "description").AddComponent<Text>();
		confirm.confirmText = Child(Button(Child(confirm.transform, "confirm"), confirm.Confirm).transform, "label").AddComponent<Text>();
		Button(Child(confirm.transform, "cancel"), confirm.Close);
		popups.Add(confirm.gameObject);

		Library();
		Drawing();
		Gallery();
		Framing();
		Store();
		Popups();
		ui.menus = menus.ToArray();
		ui.popups = popups.ToArray();

		Text status = splash.statusText;
		Engine.TextChanged -= watch;
		Engine.TextChanged += watch = t => { if (t == status) statuses.Add(t.text); };
		root.SetActive(true);
		game.SetActive(true);
	}

	public static GameObject Child(Transform parent, string name, bool active = true)
	{
		GameObject go = new GameObject(name);
		go.SetActive(active);
		go.transform.SetParent(parent, false);
		return go;
	}

	public static RectTransform Rect(Transform parent, string name)
	{
		return (RectTransform)Child(parent, name).transform;
	}

	// A child that fills its parent.
	public static RectTransform Stretched(Transform parent, string name)
	{
		RectTransform rect = Rect(parent, name);
		rect.anchorMin = Vector2.zero;
		rect.anchorMax = Vector2.one;
		rect.sizeDelta = Vector2.zero;
		return rect;
	}

	// A button that calls click, wired as in the editor.
	public static Button Button(GameObject go, UnityAction click)
	{
		Button button = go.AddComponent<Button>();
		button.targetGraphic = go.AddComponent<Image>();
		Engine.Wire(button.onClick, click);
		return button;
	}

	// A HUD panel placed by its LayoutElement in the HUD's layout.
	RectTransform Spacer(string name)
	{
		IndirectLayoutElement panel = Child(hud.transform, name).AddComponent<IndirectLayoutElement>();
		panel.layoutElement = Child(hud.transform, name + "Space").AddComponent<LayoutElement>();
		return (RectTransform)panel.transform;
	}

	// One language a strings file, named by the file, with the startup's keys.
	static SOLVEDEXLocalizerConfig Localizer(string[] files)
	{
		SOLVEDEXMasterText text = ScriptableObject.CreateInstance<SOLVEDEXMasterText>();
		text.data = files.Select(file =>
		{
			KeyValuePair<string, string>[] strings = SampleContent.Strings(file).Where(s => s.Key.StartsWith("STATUS_") || s.Key.StartsWith("DLC_")).ToArray();
			SOLVEDEXLanguageData language = ScriptableObject.CreateInstance<SOLVEDEXLanguageData>();
			language.name = Path.GetFileNameWithoutExtension(file);
			language.hashes = strings.Select(s => SampleContent.Hash(s.Key)).ToArray();
			language.strings = strings.Select(s => s.Value).ToArray();
			return language;
		}).ToArray();
		SOLVEDEXLocalizerConfig config = ScriptableObject.CreateInstance<SOLVEDEXLocalizerConfig>();
		config.name = "preloaded";
		config.mtfAll = new[] { text };
		return config;
	}

	static string RepoOf([CallerFilePath] string file = null)
	{
		return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(file), ".."));
	}
}
