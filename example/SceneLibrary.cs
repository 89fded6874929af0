/*
 * The library menu's prefab and the prefabs of its buttons: books (plain, featured and event),
 * group headers, pages, the buy-all and refresh buttons, the sponsored items of the native ads; and
 * the daily page's popup.
 */
using UI.Menus;
using UI.Menus.Components;
using UI.Popups;
using UnityEngine;
using UnityEngine.UI;

public partial class Scene
{
	/// <summary>
	/// This is a plain method, not a partial one, and the constructor calls it before every partial
	/// builder, so the library's menu is the first entry in menus and the daily popup follows the
	/// confirm popup in popups.
	/// </summary>
	void Library()
	{
		LibraryMenu menu = Child(prefabs, "LibraryMenu").AddComponent<LibraryMenu>();
		menu.title = "MENU_LIBRARY";
		// Each of the three lists is its own ScrollRect with a 1080 by 1500 viewport and an empty
		// content rect, made by List below.
		menu.itemList = List(menu, "items");
		menu.drawingList = List(menu, "drawings");
		menu.eventList = List(menu, "events");
		menu.libraryItemPrefab = Book<LibraryItemButton>("LibraryItem").gameObject;
		LibraryFeaturedItemButton featured = Book<LibraryFeaturedItemButton>("LibraryFeaturedItem");
		// The Image found here is the one that Button() added in Book as the click's target
		// graphic, so the background and the tinted graphic are the same component.
		featured.background = featured.GetComponent<Image>();
		menu.libraryItemFeaturedPrefab = featured.gameObject;
		LibraryEventItemButton events = Book<LibraryEventItemButton>("LibraryEventItem");
		events.background = events.GetComponent<Image>();
		menu.libraryItemEventPrefab = events.gameObject;
		menu.libraryBuyAllButton = Child(prefabs, "BuyAll");
		menu.libraryBuyAllButton.AddComponent<Button>();

		// The header's LayoutElement is added with default values; only its presence is set here.
		LibraryItemHeader header = Child(prefabs, "GroupHeader").AddComponent<LibraryItemHeader>();
		header.label = Child(header.transform, "label").AddComponent<Text>();
		Button(header.gameObject, header.Click);
		header.background = Child(header.transform, "background").AddComponent<Image>();
		header.lockIcon = Child(header.transform, "lock");
		header.gameObject.AddComponent<LayoutElement>();
		menu.groupHeaderPrefab = header.gameObject;

		LibraryDrawingButton page = Child(prefabs, "LibraryDrawing").AddComponent<LibraryDrawingButton>();
		// The border is the Image that Button() put on the page's root, because Button returns the
		// button and GetComponent finds that Image.
		page.border = Button(page.gameObject, page.Click).GetComponent<Image>();
		page.image = Child(page.transform, "image").AddComponent<RawImage>();
		page.outline = Child(page.transform, "outline").AddComponent<RawImage>();
		page.premiumObj = Child(page.transform, "premium");
		page.timerObj = Child(page.transform, "timer");
		page.dropShadow = Child(page.transform, "shadow");
		page.loadingSpinner = Child(page.transform, "loading");
		menu.libraryDrawingPrefab = page.gameObject;

		// the native ads' items: among the books, and among a book's pages
		menu.adsPlacementCategoryIndex = 2;
		menu.adsPlacementBookIndex = 1;
		// Both ad prefabs come from the same layout and differ only by their object name.
		menu.libraryItemAdsPrefab = Sponsored("LibraryItemAds");
		menu.libraryDrawingAdsPrefab = Sponsored("LibraryDrawingAds");

		RefreshDailyButton refresh = Child(prefabs, "RefreshDaily").AddComponent<RefreshDailyButton>();
		menu.refreshDailyButton = Button(refresh.gameObject, refresh.Click).gameObject;
		menus.Add(menu.gameObject);

		// Only the continue button is kept in a field. The new and close buttons are wired to New
		// and Close but not stored.
		DailyDrawingPopup daily = Child(prefabs, "DailyDrawingPopup").AddComponent<DailyDrawingPopup>();
		daily.image = Child(daily.transform, "image").AddComponent<RawImage>();
		daily.continueButton = Button(Child(daily.transform, "continue"), daily.Continue).gameObject;
		Button(Child(daily.transform, "new"), daily.New);
		Button(Child(daily.transform, "close"), daily.Close);
		popups.Add(daily.gameObject);
	}

	/// <summary>
	/// The viewport is a child of the list and the content a child of the viewport, the nesting
	/// that ScrollRect scrolls.
	/// </summary>
	static ScrollRect List(LibraryMenu menu, string name)
	{
		ScrollRect list = Child(menu.transform, name).AddComponent<ScrollRect>();
		list.viewport = Rect(list.transform, "viewport");
		list.viewport.sizeDelta = new Vector2(1080, 1500); // the visible part of the list
		list.content = Rect(list.viewport, "content");
		return list;
	}

	// An ad's item: a tap reports the click; the large-image and the icon layouts in its filter.
	GameObject Sponsored(string name)
	{
		// This uses the instance's prefabs holder, so it is not static, unlike List and
		// AdsContent.
		SponsoredAdsButton ad = Child(prefabs, name).AddComponent<SponsoredAdsButton>();
		((RectTransform)ad.transform).sizeDelta = new Vector2(1000, 300);
		Button(ad.gameObject, ad.AdClicked);
		ad.spiral = Child(ad.transform, "spiral");
		// The filter fills the ad, and the main and icon contents each fill the filter, so both
		// layouts cover the same area.
		ad.filter = Stretched(ad.transform, "filter");
		ad.mainContent = AdsContent(ad.filter, "main");
		ad.iconContent = AdsContent(ad.filter, "icon");
		return ad.gameObject;
	}

	/// <summary>
	/// Each content gets the same five children (image, icon, title, description and action),
	/// whichever layout it is.
	/// </summary>
	static AdsContent AdsContent(Transform parent, string name)
	{
		AdsContent content = Stretched(parent, name).gameObject.AddComponent<AdsContent>();
		content.mainImage = Child(content.transform, "image").AddComponent<RawImage>();
		content.iconImage = Child(content.transform, "icon").AddComponent<RawImage>();
		content.title = Child(content.transform, "title").AddComponent<Text>();
		content.description = Child(content.transform, "description").AddComponent<Text>();
		content.callToActionText = Child(content.transform, "action").AddComponent<Text>();
		return content;
	}

	/// <summary>
	/// The constraint lets one builder serve the plain, featured and event books. Each gets a
	/// label, an icon and a click on its root, and the featured and event callers then take the
	/// root's Image as their background.
	/// </summary>
	T Book<T>(string name) where T : LibraryItemButton
	{
		T book = Child(prefabs, name).AddComponent<T>();
		book.label = Child(book.transform, "label").AddComponent<Text>();
		book.icon = Child(book.transform, "icon").AddComponent<Image>();
		Button(book.gameObject, book.Click);
		return book;
	}
}
