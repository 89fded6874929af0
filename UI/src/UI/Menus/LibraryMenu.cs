/*
 * Builds and drives a library screen with three scroll lists: the main book list, the list of
 * event books, and the pages of one open book, with one list visible at a time. Init and Reset
 * build the main list through LoadLibrary. Clicking an item either opens the events list or calls
 * LoadBook, which first downloads the book's bundle when it is not loaded. Each switch into a
 * sub-list registers a back action that restores the previous list. While a book is open, a
 * coroutine loads and unloads page thumbnails by visibility, and Update refreshes the daily page
 * countdown. Native ad caches are static and fill ad slots inserted at configured indexes.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using metrics;
using Game;
using UnityIAP;
using UI.Menus.Components;
using UI.Popups;
using Util;
using UI;
using DLC;


namespace UI.Menus
{
	public class LibraryMenu : MenuScript 
	{
		/// <summary>
		/// The featured book is listed once the user has coloured at least this many unique pages,
		/// unless buy-all is owned or one of its groups is already unlocked.
		/// </summary>
		private const int NUM_COLORED_FOR_FEATURED = 3;

		/// <summary>
		/// Index of the book in the main or events list before which the category ad is inserted; a
		/// value at or past the list length means no ad appears.
		/// </summary>
		public int adsPlacementCategoryIndex;

		/// <summary>
		/// Page index, counted within each group after sorting, before which a book ad is inserted,
		/// so every group with more pages than this gets its own ad.
		/// </summary>
		public int adsPlacementBookIndex;

		public GameObject libraryItemPrefab;

		public GameObject libraryItemAdsPrefab;

		public GameObject libraryItemFeaturedPrefab;

		public GameObject libraryDrawingPrefab;

		public GameObject libraryDrawingAdsPrefab;

		public GameObject libraryBuyAllButton;

		public GameObject groupHeaderPrefab;

		public GameObject libraryItemEventPrefab;

		public GameObject refreshDailyButton;

		/// <summary>
		/// Static so the ad caches outlive this menu instance; Init creates them only when both are
		/// still null.
		/// </summary>
		public static CachedNativeAds nativeAdsCategory = null;
		public static CachedNativeAds nativeAdsBook = null;

		/// <summary>
		/// Holds the most recently created ad slot, so the load callbacks can fill it whether the
		/// ad arrives before or after the slot is built.
		/// </summary>
		private SponsoredAdsButton categoryAdsButton = null;
		private SponsoredAdsButton bookAdsButton = null;

		/// <summary>
		/// Only one of these three lists is active at a time; Init, Reset, LoadBook,
		/// LoadEventsLibrary and the back actions switch between them.
		/// </summary>
		public ScrollRect itemList;
		public ScrollRect drawingList;
		public ScrollRect eventList;

		/// <summary>
		/// Carries the open book so that LoadState can reopen it, for example when returning from
		/// the drawing menu; a null book leaves the main list showing.
		/// </summary>
		public class LibraryMenuState : MenuState
		{
			public ColoringBook book;
		}

		/// <summary>
		/// Page buttons of the open book that ManageResourcesCo polls; it is cleared every time
		/// drawingList's children are destroyed.
		/// </summary>
		List<LibraryDrawingButton> drawingButtons = new List<LibraryDrawingButton>();

		public override void Init()
		{
			base.Init();

			// Prefab children are removed and the main list is shown first, so a reused menu
			// starts from a clean state.
			Utils.DestroyChildren(itemList.content);
			Utils.DestroyChildren(drawingList.content);
			Utils.DestroyChildren(eventList.content);
			itemList.gameObject.SetActive(true);
			drawingList.gameObject.SetActive(false);
			eventList.gameObject.SetActive(false);

			UnityMetricsManager.LogEvent(Metrics.EventNames.INIT_LIBRARY_MENU);

			if(nativeAdsCategory == null && nativeAdsBook == null)
			{
				nativeAdsCategory = new CachedNativeAds("native_category_list");
				nativeAdsBook = new CachedNativeAds("native_book_list");
			}

			// If no ad slot exists yet, these callbacks do nothing; LoadLibrary fills the slot
			// later by calling OnCategoryAdsLoaded itself once it is created.
			nativeAdsCategory.Load(OnCategoryAdsLoaded);
			nativeAdsBook.Load(OnBookAdsLoaded);
			LoadLibrary();
		}


		void BuyAllClick()
		{
			UnlockPopup popup = UIManager.Instance.CreatePopup<UnlockPopup>();
			popup.InitBuyAll();
			// Rebuilding after the purchase hides the buy-all button and refreshes the lock state
			// of every item.
			popup.OnUnlock += delegate()
			{
				LoadLibrary();
			};
		}

		/// <summary>
		/// Rebuilds the main list in this order: the featured book if it qualifies, the daily page
		/// book, priority books in their stored order, then all remaining books sorted by title.
		/// </summary>
		private void LoadLibrary()
		{
			Utils.DestroyChildren(itemList.content);

			// A copy, so the removals below do not alter the shared book list.
			List<ColoringBook> coloringBooks = new List<ColoringBook>(AllData.Instance.allColoringBooks.books);
			List<ColoringBook> priorityBooks = AllData.Instance.allColoringBooks.priorityBooks;
			List<ColoringBook> eventBooks = AllData.Instance.allColoringBooks.eventBooks;

			ColoringBook featured = AllData.Instance.allColoringBooks.featuredBook;
			
			//daily page book
			ColoringBook dailyPage = AllData.Instance.allColoringBooks.dailyPageBook;
			
			//event books
			ColoringBook currentEventBook = AllData.Instance.allColoringBooks.eventBook;

			// Featured, daily, event and priority books are taken out so each appears only in the
			// place given to it below; Remove and RemoveAll do nothing for entries that are not
			// present.
			coloringBooks.Remove(featured);
			coloringBooks.Remove(dailyPage);
			coloringBooks.RemoveAll(delegate(ColoringBook x) 
			{
				return eventBooks.Contains(x);
			});
			coloringBooks.RemoveAll(delegate(ColoringBook x) 
			{
				return priorityBooks.Contains(x);
			});

			// After the list is built, this becomes the number of leading featured entries. The
			// buy-all button goes before the book at that index. Example: with featured and daily
			// both shown it is 2, so the button sits after the daily page and before the first
			// priority book.
			int featuredIndex = 1;

			List<ColoringBook> featuredBooks = new List<ColoringBook>();

			if(featured != null && featured != dailyPage)
			{
				// Example: with two unique pages coloured, no unlocked group and no buy-all, the
				// featured book is left out and featuredIndex becomes 1.
				if(StoreInventory.Instance.HasBuyAll() || 
					(
						ColouringBookAdManager.Instance.LocalAdData.UniquePagesColoured >= NUM_COLORED_FOR_FEATURED ||
						featured.groups.Where(x => x.Unlocked()).FirstOrDefault() != null 
					)
				)			
				{
					featuredBooks.Add(featured);
				}
			}
				
			// The daily page book is always added, directly after the featured book when that is
			// shown.
			featuredBooks.Add(dailyPage);
			


			featuredIndex = featuredBooks.Count;

			featuredBooks.AddRange(priorityBooks);
			featuredBooks.AddRange(coloringBooks.OrderBy(x => x.title).ToList());

			for (int i = 0; i < featuredBooks.Count; i++)
			{
				// The ad is placed before the book at this index, and only if an ad is already
				// cached when the list is built.
				if(i == adsPlacementCategoryIndex && nativeAdsCategory.HasAd())
				{
					var adsBook = GameObject.Instantiate(libraryItemAdsPrefab);
					adsBook.transform.SetParent(itemList.content.transform, false);
					categoryAdsButton = adsBook.GetComponent<SponsoredAdsButton>();
					OnCategoryAdsLoaded();
					var layoutIAA = adsBook.AddComponent<LayoutElement>();
					layoutIAA.preferredHeight = adsBook.GetComponent<RectTransform>().sizeDelta.y;
				}

				// The buy-all button is shown only while the product is listed for sale and not
				// yet owned.
				if(i == featuredIndex)
				{
					Product product = UnityIAPHandler.Instance.GetProduct("com.rentalia.msmcolor.buyall");
					bool isSale = ( product != null && UnityIAPHandler.Instance.ProductForSale(product) );
					if(isSale && !StoreInventory.Instance.HasBuyAll())
					{
						var buyAllItem = GameObject.Instantiate(libraryBuyAllButton);
						buyAllItem.transform.SetParent(itemList.content.transform, false);
						var layoutBA = buyAllItem.AddComponent<LayoutElement>();
						layoutBA.preferredHeight = buyAllItem.GetComponent<RectTransform>().sizeDelta.y;
						buyAllItem.GetComponent<Button>().onClick.AddListener(delegate()
						{
							BuyAllClick();
						});
					}
				}
					
				// Both the featured and the daily page book use the featured prefab, and the
				// current event book uses the event prefab.
				bool featuredBook = (featuredBooks[i] == featured || featuredBooks[i] == dailyPage);
				bool eventBook = ( featuredBooks[i] == currentEventBook );

				GameObject libraryItem;
				if(featuredBook)
				{
					libraryItem = GameObject.Instantiate(libraryItemFeaturedPrefab);
				}
				else if(eventBook)
				{
					libraryItem = Instantiate(libraryItemEventPrefab);
				}
				else
				{
					libraryItem = GameObject.Instantiate(libraryItemPrefab);
				}

				libraryItem.transform.SetParent(itemList.content.transform, false);
				var libraryItemButton = libraryItem.GetComponent<LibraryItemButton>();
				libraryItemButton.Init(featuredBooks[i]);
				// The button's component type decides the handler: event items open the events
				// list instead of a single book.
				if(libraryItemButton is LibraryEventItemButton)
				{
					libraryItemButton.OnClick += libraryEventItem_OnClick;
				}
				else
				{
					libraryItemButton.OnClick += libraryItem_OnClick;
				}
				// Each row gets a LayoutElement with the prefab's designed height, so the list's
				// layout group does not resize it.
				var layout = libraryItem.AddComponent<LayoutElement>();
				layout.preferredHeight = libraryItem.GetComponent<RectTransform>().sizeDelta.y;
			}
		}



		/// <summary>
		/// Shows the events list, built from all event books sorted by title with the normal item
		/// prefab and the same category ad index as the main list.
		/// </summary>
		private void LoadEventsLibrary()
		{
			itemList.gameObject.SetActive(false);
			drawingList.gameObject.SetActive(false);
			eventList.gameObject.SetActive(true);
			Utils.DestroyChildren(eventList.content);

			var eventBooks = new List<ColoringBook>(AllData.Instance.allColoringBooks.eventBooks);
		    var sortedEvents = new List<ColoringBook>();
		    sortedEvents.AddRange(eventBooks.OrderBy(x => x.title).ToList());

			for(int i = 0; i < sortedEvents.Count; i++)
			{
				if(i == adsPlacementCategoryIndex && nativeAdsCategory.HasAd())
				{
					var adsBook = GameObject.Instantiate(libraryItemAdsPrefab);
					adsBook.transform.SetParent(eventList.content.transform, false);
					categoryAdsButton = adsBook.GetComponent<SponsoredAdsButton>();
					OnCategoryAdsLoaded();
					var layoutIAA = adsBook.AddComponent<LayoutElement>();
					layoutIAA.preferredHeight = adsBook.GetComponent<RectTransform>().sizeDelta.y;
				}

				var libraryItem = GameObject.Instantiate(libraryItemPrefab);
				libraryItem.transform.SetParent(eventList.content.transform, false);
				var libraryItemButton = libraryItem.GetComponent<LibraryItemButton>();
				libraryItemButton.Init(sortedEvents[i]);
				if(libraryItemButton is LibraryEventItemButton)
				{
					libraryItemButton.OnClick += libraryEventItem_OnClick;
				}
				else
				{
					libraryItemButton.OnClick += libraryItem_OnClick;
				}
				var layout = libraryItem.AddComponent<LayoutElement>();
				layout.preferredHeight = libraryItem.GetComponent<RectTransform>().sizeDelta.y;
			}

			// Going back returns to the main list and clears any drawing buttons left over from a
			// book opened inside the events list.
			RegisterBackButtonEvent( delegate() 
			{
				itemList.gameObject.SetActive(true);
				eventList.gameObject.SetActive(false);
				drawingButtons.Clear();
				Utils.DestroyChildren(drawingList.content);

				UIManager.Instance.hud.title.text = SOLVEDEXLocalization.Instance.getString(title); 
			});
		}

		/// <summary>
		/// Returns to the main list, scrolled to the top (a vertical normalized position of 1 is
		/// the top), with no open book, and rebuilds it.
		/// </summary>
		public override void Reset()
		{
			base.Reset();
			itemList.gameObject.SetActive(true);
			drawingList.gameObject.SetActive(false);
			currentBook = null;
			eventList.gameObject.SetActive(false);
			itemList.verticalNormalizedPosition = 1.0f;
			drawingList.verticalNormalizedPosition = 1.0f;
			eventList.verticalNormalizedPosition = 1.0f;

			LoadLibrary();
		}

		/// <summary>
		/// Adds a square-celled grid with two columns to fill the holder's width.
		/// </summary>
		UnityEngine.UI.GridLayoutGroup CreateButtonGrid(GameObject gridHolder)
		{
			var grid = gridHolder.AddComponent<UnityEngine.UI.GridLayoutGroup>();
			grid.spacing = new Vector2(25.0f,25.0f);
			grid.childAlignment = TextAnchor.MiddleCenter;
			
			// Forces a layout pass so the holder's rect has its laid-out width before it is read.
			Canvas.ForceUpdateCanvases();

			// One spacing gap is subtracted because two columns have one gap between them.
			// Example: a 1000-wide holder with 25 spacing and no padding gives (1000 - 25) / 2 =
			// 487.5 per cell.
			float width = ((grid.GetComponent<RectTransform>()).rect.width - grid.spacing.x) - grid.padding.left - grid.padding.right;
			int cells = 2; //keeping this dynamic allows for more or less columns
			float cellsize = width / cells;
			grid.cellSize = new Vector2(cellsize, cellsize);	
			return grid;
		}

		/// <summary>
		/// Waits for the book's bundle download. If the bundle is still not loaded afterwards, it
		/// offers a full content download; otherwise it calls LoadBook again, which now finds the
		/// bundle loaded and builds the pages.
		/// </summary>
		IEnumerator DownloadBook(ColoringBook book)
		{
			yield return DLCManager.Instance.DownloadBookCo(book.GetBundleId());

			if(!GlobalLookupManager.Instance.IsBundleLoaded(book.GetBundleId()))
			{
				Debug.Log("Unable to load Asset Bundle: " + book.GetBundleId());
				ConfirmPopup p = UIManager.Instance.CreatePopup<ConfirmPopup>();
				p.Init("MISSING_DLC_TITLE", "MISSING_BOOK", "DOWNLOAD");
				p.OnConfirm += delegate() 
				{
					Debug.Log("Initiate DLC");
					StartCoroutine(DLCManager.Instance.DownloadCo(false));
				};
			}
			else
			{
				LoadBook(book);
			}

		}
		
		ColoringBook currentBook;
		/// <summary>
		/// A null book only clears currentBook and leaves the lists as they are; LoadState passes
		/// null when the saved state had no open book.
		/// </summary>
		public void LoadBook(ColoringBook book)
		{
			//if all the chunks for this book haven't been downloaded, download them
			if(book != null && !GlobalLookupManager.Instance.IsBundleLoaded(book.GetBundleId()))
			{
				StartCoroutine(DownloadBook(book));
			}
			else
			{
				currentBook = book;

				if(book == null)
				{
					return;
				}

				// Clears the daily page state so that Update stops refreshing the countdown unless
				// the daily branch below sets it again.
				timeRemainingLabel = null;
				currentDailyPageId = -1;
				drawingButtons.Clear();

				UIManager.Instance.hud.title.text = (string.IsNullOrEmpty(book.title)) ? book.name : SOLVEDEXLocalization.Instance.getString(book.title);

				Utils.DestroyChildren(drawingList.content);

				// Records whether the book was opened from the events list, so the back action
				// returns to that list.
				bool eventBook = eventList.gameObject.activeSelf;
				eventList.gameObject.SetActive(false);
				itemList.gameObject.SetActive(false);
				drawingList.gameObject.SetActive(true);

				RegisterBackButtonEvent( delegate() 
				{
				
					if(eventBook)
					{
						eventList.gameObject.SetActive(true);
						itemList.gameObject.SetActive(false);
					}
					else
					{
						itemList.gameObject.SetActive(true);
						eventList.gameObject.SetActive(false);
					}
				
					drawingList.gameObject.SetActive(false);
					currentBook = null;
					drawingButtons.Clear();
				
					Utils.DestroyChildren(drawingList.content);
				
					UIManager.Instance.hud.title.text = SOLVEDEXLocalization.Instance.getString(title);
				});

				// For the daily page book, today's page gets its own section, and the other pages
				// are listed only if the daily data marks them unlocked.
				if(book == AllData.Instance.allColoringBooks.dailyPageBook)
				{
					ColoringBookPage todaysPage = DailyDrawingData.Instance.GetTodaysPage();

					List<ColoringBookPage> pages = new List<ColoringBookPage>();
					for (int g = 0; g < book.groups.Count; g++)
					{
						foreach(var p in book.groups[g].pages)
						{
							if(p != todaysPage && DailyDrawingData.Instance.PageUnlocked(p))
							{
								pages.Add(p);
							}
						}
					}
					if(todaysPage != null)
					{
						// Update compares this id with today's page to detect when a new daily
						// page becomes available.
						currentDailyPageId = todaysPage.id;

						var todaysPageHeader = GameObject.Instantiate(groupHeaderPrefab);
						todaysPageHeader.transform.SetParent(drawingList.content, false);
						var todaysPageTitle = SOLVEDEXLocalization.Instance.getString("TODAYS_PAGE");
						LibraryItemHeader todaysHeaderComp = todaysPageHeader.GetComponent<LibraryItemHeader>();
						todaysHeaderComp.Init(todaysPageTitle);

						GameObject todaysPageGridHolder = new GameObject("grid");
						todaysPageGridHolder.transform.SetParent(drawingList.content, false);
						CreateButtonGrid(todaysPageGridHolder);

						//create todays drawing if it's available
						var o = GameObject.Instantiate(libraryDrawingPrefab);
						o.transform.SetParent(todaysPageGridHolder.transform, false);
						var button = o.GetComponent<LibraryDrawingButton>();
						button.Init(todaysPage);
						button.OnClick += dailyDrawingItem_OnClick;
						drawingButtons.Add(button);

						var timeRemaningItem = Instantiate(groupHeaderPrefab);
						timeRemaningItem.transform.SetParent(drawingList.content, false);
						var timeRemainingHeader = timeRemaningItem.GetComponent<LibraryItemHeader>();
						timeRemainingLabel = timeRemainingHeader;
						// The countdown is drawn as a header without its background; Update
						// rewrites its text every frame.
						timeRemainingHeader.Init(DailyDrawingData.Instance.TimeRemaining);
						timeRemainingHeader.background.gameObject.SetActive(false);

						var refreshButtonObj = Instantiate(refreshDailyButton);
						refreshButtonObj.transform.SetParent(drawingList.content, false);
						refreshButton = refreshButtonObj.GetComponent<RefreshDailyButton>();
						refreshButton.OnClick += refreshButton_OnClick;
						// Kept hidden until Update sees that today's page has changed.
						refreshButton.gameObject.SetActive(false);
					}
					
					//create unlocked pages for user to doodle on
					if(pages.Count > 0)
					{
						var unlockedHeader = GameObject.Instantiate(groupHeaderPrefab);
						unlockedHeader.transform.SetParent(drawingList.content, false);
						var unlockedTitle = SOLVEDEXLocalization.Instance.getString("UNLOCKED_PAGES");
						LibraryItemHeader comp = unlockedHeader.GetComponent<LibraryItemHeader>();
						comp.Init(unlockedTitle);

						GameObject unlockedGridHolder = new GameObject("grid");
						unlockedGridHolder.transform.SetParent(drawingList.content, false);
						CreateButtonGrid(unlockedGridHolder);

						for(int k=0; k<pages.Count; k++)
						{
							var drawing = GameObject.Instantiate(libraryDrawingPrefab);
							drawing.transform.SetParent(unlockedGridHolder.transform, false);
							var libraryDrawingButton = drawing.GetComponent<LibraryDrawingButton>();
							libraryDrawingButton.Init(pages[k]);
							libraryDrawingButton.OnClick += drawingItem_OnClick;
							drawingButtons.Add(libraryDrawingButton);					
						}

					}
					
				}
				else
				{
					// For other books, each group gets a header and a grid. An untitled group
					// falls back to the localised group label plus its 1-based position, so the
					// third group reads "... 3".
					for(int i = 0; i < book.groups.Count; i++)
					{
						var group = book.groups[i];

						var headerObject = GameObject.Instantiate(groupHeaderPrefab);
						headerObject.transform.SetParent(drawingList.content, false);

						var title = string.Empty;
						if(!string.IsNullOrEmpty(group.title))
							title = SOLVEDEXLocalization.Instance.getString(group.title);
						else
							title = SOLVEDEXLocalization.Instance.getString("GROUP_TITLE") + " " + (i+1).ToString();

						LibraryItemHeader comp = headerObject.GetComponent<LibraryItemHeader>();
						comp.Init(group, title);
						// Clicking a group header opens an unlock popup for that whole group.
						comp.OnClick += ((LibraryItemHeader header) => 
						{
							var popup = UIManager.Instance.CreatePopup<UnlockPopup>();
							popup.Init(header.group);	// Added on request to unlock the whole group.
						});

						GameObject gridHolder = new GameObject("grid");
						gridHolder.transform.SetParent(drawingList.content, false);
						var grid = CreateButtonGrid(gridHolder);
						// Sorting by descending free puts free pages first; OrderByDescending is
						// stable, so pages keep their stored order within each half.
						var pages = group.pages.OrderByDescending(x => x.free).ToList();
						for(int k=0; k<pages.Count; k++)
						{
							if(k == adsPlacementBookIndex && nativeAdsBook.HasAd())
							{
								var adsCatItem = GameObject.Instantiate(libraryDrawingAdsPrefab);
								bookAdsButton = adsCatItem.GetComponent<SponsoredAdsButton>();
								// The ad slot is given one cell width plus spacing, the horizontal
								// step of a single grid cell.
								bookAdsButton.SetParent(gridHolder.transform, grid.spacing.x + grid.cellSize.x);
								OnBookAdsLoaded();
							}

							var drawing = GameObject.Instantiate(libraryDrawingPrefab);
							drawing.transform.SetParent(gridHolder.transform, false);
							var libraryDrawingButton = drawing.GetComponent<LibraryDrawingButton>();
							libraryDrawingButton.Init(pages[k], group);
							libraryDrawingButton.OnClick += drawingItem_OnClick;
							drawingButtons.Add(libraryDrawingButton);					
						}
					}
				}
				// Starts the open book at the top and restarts the visibility poller, so only one
				// copy runs for the current set of buttons.
				drawingList.verticalNormalizedPosition = 1.0f;

				if(resourceManagementCo != null)
				{
					StopCoroutine(resourceManagementCo);
				}
				resourceManagementCo = StartCoroutine(ManageResourcesCo());

				UnityMetricsManager.LogEvent(Metrics.EventNames.LIBRARY_LOAD_BOOK, new Dictionary<string, string>() {
					{"book_id", book.id.ToString()},
					{"book_name", book.name}
				});
			}
		}

		void refreshButton_OnClick (RefreshDailyButton button)
		{
			Debug.Log("Refresh BUtton CLicked");
			ColoringBook book = currentBook;
			// Back runs the book's registered back action, restoring the list and clearing the
			// pages, before the same book is rebuilt so that today's page is picked again.
			Back(); // LoadBook registers the book's back action again
			LoadBook(book);
		}

		Coroutine resourceManagementCo;
		/// <summary>
		/// Waits one frame so the layout is in place, then every half second tests each page
		/// button. It maps the top-left and bottom-right world corners (indexes 1 and 3 from
		/// GetWorldCorners) into viewport space and loads the button if either corner lies inside
		/// the viewport, unloading it otherwise. The loop only ends when LoadBook stops it.
		/// </summary>
		IEnumerator ManageResourcesCo()
		{
			yield return new WaitForEndOfFrame();
			while(true)
			{
				Rect viewportRect = drawingList.viewport.GetComponent<RectTransform>().rect;
				for(int i=0; i<drawingButtons.Count; i++)
				{
					var currentRT = drawingButtons[i].GetComponent<RectTransform>();
					Vector3[] corners = new Vector3[4];
					currentRT.GetWorldCorners(corners);

					Vector3 tl =  drawingList.viewport.transform.InverseTransformPoint(corners[1]);
					Vector3 br = drawingList.viewport.transform.InverseTransformPoint(corners[3]);

					//one corner is in the viewport
					if(viewportRect.Contains(tl) || viewportRect.Contains(br))
					{
						drawingButtons[i].Load();
					}
					else
					{
						drawingButtons[i].Unload();
					}
				}
				yield return new WaitForSeconds(0.5f);
				yield return new WaitForEndOfFrame();
			}
		}

		void libraryItem_OnClick(LibraryItemButton button)
		{
			LoadBook(button.book);
		}

		void dailyDrawingItem_OnClick (LibraryDrawingButton button)
		{
			// On continue, it opens the drawing menu and returns to the current menu's state. It
			// starts a new drawing when the popup has none or when the user asked for a new one;
			// otherwise it resumes the existing drawing.
			DailyDrawingPopup popup = UIManager.Instance.CreatePopup<DailyDrawingPopup>();
			popup.UpdateDrawing(button.page);
			popup.OnContinue += delegate(bool newDrawing) {
				
				MenuState lastState = UIManager.Instance.CurrentMenu.GetState();
				DrawingMenu drawingMenu = UIManager.Instance.CreateMenu<DrawingMenu>();
				drawingMenu.LastState = lastState;

				if(popup.userDrawing == null || newDrawing)
				{
					UserDrawing drawing = DrawingManager.Instance.CreateUserDrawing(popup.currentPage);
					drawingMenu.Init(drawing);
				}
				else
				{
					drawingMenu.Init(popup.userDrawing);
				}
			};
		}

		void drawingItem_OnClick(LibraryDrawingButton button)
		{
			// For an unlocked page without a saved drawing, only the new option exists and runs at
			// once; with a saved drawing, the context bar offers continue, share and new. A locked
			// page opens the unlock popup for its group and page.
			if(button.IsUnlocked())
			{
				var newDrawing = new ContextBar.ContextInfo()
				{
					name = "BUTTON_NEW",
					action = delegate()
					{
						UnityMetricsManager.LogEvent(Metrics.EventNames.LIBRARY_NEW_PAGE, new Dictionary<string, string>() {
							{"page_name", button.page.name},
							{"page_id", button.page.id.ToString()},
							{"page_state", button.page.GetState().ToString()},
							{"is_free", button.page.free.ToString()}
						});

						DrawingMenu drawingMenu = UIManager.Instance.CreateMenu<DrawingMenu>();
						// Storing this menu's state lets the drawing menu return to the same open
						// book through LoadState.
						drawingMenu.LastState = GetState();

						UserDrawing drawing = DrawingManager.Instance.CreateUserDrawing(button.page);
						drawingMenu.Init(drawing);

					}
				};
				
				var resume = new ContextBar.ContextInfo()
				{
					name = "BUTTON_CONTINUE",
					action = delegate()
					{
						UnityMetricsManager.LogEvent(Metrics.EventNames.LIBRARY_CONTINUE_PAGE, new Dictionary<string, string>() {
							{"page_name", button.page.name},
							{"page_id", button.page.id.ToString()},
							{"page_state", button.page.GetState().ToString()},
							{"is_free", button.page.free.ToString()}
						});

						DrawingMenu drawingMenu = UIManager.Instance.CreateMenu<DrawingMenu>();
						drawingMenu.LastState = GetState();
						drawingMenu.Init(button.userDrawing);
					}
				};
				
				var share = new ContextBar.ContextInfo()
				{
					name = "BUTTON_SHARE",
					action = delegate()
					{
						UnityMetricsManager.LogEvent(Metrics.EventNames.LIBRARY_SHARE_PAGE, new Dictionary<string, string>() {
							{"page_name", button.page.name},
							{"page_id", button.page.id.ToString()},
							{"page_state", button.page.GetState().ToString()},
							{"is_free", button.page.free.ToString()}
						});

						FramingMenu framingMenu = UIManager.Instance.CreateMenu<FramingMenu>();
						framingMenu.LastState = GetState();
						framingMenu.Init(button.userDrawing);
					}
				};

				var options = new List<ContextBar.ContextInfo>();
				if(button.userDrawing != null)
				{
					options.Add(resume);
					options.Add(share);
				}
				options.Add(newDrawing);

				if(options.Count == 1)
				{
					options[0].action();
				}
				else
				{
					UIManager.Instance.hud.contextBar.ShowContext(options.ToArray());
				}
			}
			else
			{
				var popup = UIManager.Instance.CreatePopup<UnlockPopup>();
				popup.Init(button.group, button.page);
			}

			// The click is logged for locked and unlocked pages alike, after the chosen action has
			// started.
			UnityMetricsManager.LogEvent(Metrics.EventNames.LIBRARY_CLICK_PAGE, new Dictionary<string, string>() {
				{"page_name", button.page.name},
				{"page_id", button.page.id.ToString()},
				{"page_state", button.page.GetState().ToString()},
				{"is_free", button.page.free.ToString()}
			});
		}

		void libraryEventItem_OnClick(LibraryItemButton button)
		{
			LoadEventsLibrary();
		}

		public override MenuState GetState()
		{
			// Only the open book is saved; which list was active is not part of the state.
			LibraryMenuState state = CreateMenuState<LibraryMenuState>();
			state.book = this.currentBook;
			return state;
		}

		public override void LoadState(MenuState menuState)
		{
			base.LoadState(menuState);
			// The cast requires the state to be a LibraryMenuState; any other type throws an
			// InvalidCastException.
			LibraryMenuState state = (LibraryMenuState)menuState;
			LoadBook(state.book);
		}

		/// <summary>
		/// Non-null only while the daily page book is open with a page for today.
		/// </summary>
		LibraryItemHeader timeRemainingLabel;

		/// <summary>
		/// -1 means no daily page is shown. The same value is used when today has no page, so in
		/// that case the two compare equal.
		/// </summary>
		int currentDailyPageId = -1;

		RefreshDailyButton refreshButton;


		/// <summary>
		/// Each frame, if today's page id no longer matches the one shown (for example, 12 is shown
		/// but today's page is now 13), the countdown is replaced with the new-image text and the
		/// refresh button appears.
		/// </summary>
		void Update()
		{
			//update time remaining label
			if(timeRemainingLabel != null)
			{
				var text = DailyDrawingData.Instance.TimeRemaining;

				if(currentDailyPageId != (DailyDrawingData.Instance.GetTodaysPage()?.id ?? -1))
				{
					text = SOLVEDEXLocalization.Instance.getString("NEW_IMAGE_AVAILABLE");
					refreshButton.gameObject.SetActive(true);
				}

				timeRemainingLabel.label.text = text;
			}
		}

		/// <summary>
		/// Called both as the cache's load callback and right after an ad slot is built; it fills
		/// the slot only when both the slot and the ad are ready.
		/// </summary>
		void OnCategoryAdsLoaded()
		{
			if(categoryAdsButton != null && nativeAdsCategory.Initialized())
			{
				categoryAdsButton.Init(nativeAdsCategory.GetAd());
			}
		}

		void OnBookAdsLoaded()
		{
			// Book ads work the same way, filling the last ad slot created by LoadBook.
			if(bookAdsButton != null && nativeAdsBook.Initialized())
			{
				bookAdsButton.Init(nativeAdsBook.GetAd());
			}
		}
	}

}
