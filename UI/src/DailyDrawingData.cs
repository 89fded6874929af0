/*
 * Tracks the daily free drawing, which is a page picked at random from the daily book. That page
 * stays today's page until the next UTC midnight. The class also keeps a list of pages the player
 * has unlocked, each with its own expiry time. GetTodaysPage picks a new page when none is set or
 * the day has expired, and the changing methods write the whole state as JSON to the player save
 * file. Load restores that file over the defaults set in the constructor; times are stored as
 * milliseconds from DrawingManager.epoch.
 */
using UnityEngine;
using DLC;
using UnityCommon;
using javax.json;
using System.Linq;
using System.Collections.Generic;

public class DailyDrawingData
{
	/// <summary>
	/// Unlock record for one page. Its expiry is set 24 hours after creation or reset, but that
	/// expiry plays no part in HasExpired.
	/// </summary>
	public class DailyDrawingInfo : SaveDataBase
	{
		private const string PAGE_ID = "page_id";
		private const string EXPIRY_DATE_ID = "expiry_date";

		public int pageId;
		System.DateTime expiryDate;

		public DailyDrawingInfo()
		{
			ResetExpiry();
		}

		public void ResetExpiry()
		{
			expiryDate = System.DateTime.UtcNow.AddMilliseconds(PAGE_EXPIERY_TIME_MS);
		}

		public bool HasExpired
		{
			get
			{
				// never expire
				return false;
			}
		}

		public System.TimeSpan TimeRemaining
		{
			get
			{
				// Negative once the expiry time has passed.
				return expiryDate - System.DateTime.UtcNow;
			}
		}

		public override JsonObjectBuilder buildJson()
		{
			JsonObjectBuilder builder = base.buildJson();
			builder.add(PAGE_ID, pageId);
			builder.add(EXPIRY_DATE_ID, UnityCommon.Util.Utils.TimeSinceEpoch(expiryDate));
			return builder;
		}

		public override void fromJson(JsonObject json)
		{
			pageId = json.getInt(PAGE_ID);
			// Decodes the milliseconds written by buildJson back into a UTC time.
			expiryDate = DrawingManager.epoch.AddMilliseconds(json.getJsonNumber(EXPIRY_DATE_ID).longValue());
		}
	}

	private static DailyDrawingData Instance_ = null;
	private const string PLAYER_PACK_NAME = "playerState";
	private const string PLAYER_FOLDER_NAME = "player";
	private const string SAVE_FILE_NAME = "dailyDrawing.sav";
	private const string UNLOCKED_PAGES_ID = "unlocked_pages";
	private const string EXPIRY_DATE_ID = "expiry_date";
	private const string TODAYS_PAGE_ID = "todays_page";
	private const string LAST_VIEWED_PAGE_ID = "last_viewed_page";
	public const int DAILY_EXPIERY_TIME_MS = 86400000; // 24 hours
	public const int PAGE_EXPIERY_TIME_MS = 86400000; // 24 hours

	public List<DailyDrawingInfo> unlockedPages;
	public System.DateTime expiryDate;

	public DailyDrawingData()
	{
		todaysPageId = -1;
		lastViewedPageId = -1;
		unlockedPages = new List<DailyDrawingInfo>();
		ResetExpiryDate();
	}

	public static DailyDrawingData Instance { get { if (Instance_ == null) Instance_ = new DailyDrawingData(); return Instance_; } }
	public int todaysPageId { get; private set; }
	public int lastViewedPageId { get; private set; }

	public string TimeRemaining
	{
		get
		{
			System.TimeSpan remaining = expiryDate - System.DateTime.UtcNow;
			// Uses only the hour, minute and second parts of the remaining time, each padded to
			// two digits.
			string hours = remaining.Hours.ToString("00");
			string minutes = remaining.Minutes.ToString("00");
			string seconds = remaining.Seconds.ToString("00");
			return string.Format(SOLVEDEXLocalization.Instance.getString("NEXT_FREE_IMAGE"), hours, minutes, seconds);
		}
	}

	public bool HasExpired
	{
		get
		{
			return System.DateTime.UtcNow >= expiryDate;
		}
	}

	public bool HasNewPage
	{
		get
		{
			// True when a page has been chosen and it differs from the last viewed one; -1 means
			// none.
			return todaysPageId != -1 && todaysPageId != lastViewedPageId;
		}
	}

	private void ResetExpiryDate()
	{
		// Adds 24 hours and truncates to the day, so the expiry falls at the next UTC midnight.
		// For example, a call at 15:30 UTC gives 00:00 of the following day.
		expiryDate = System.DateTime.UtcNow.AddMilliseconds(DAILY_EXPIERY_TIME_MS).Date;
	}

	public void SetLastViewedPage(ColoringBookPage page)
	{
		if (page == null)
		{
			lastViewedPageId = -1;
		}
		else
		{
			lastViewedPageId = page.id;
		}
		Save();
	}

	public void UnlockPage(ColoringBookPage page)
	{
		// A page gets a new record and a save only once. An existing record has its expiry reset
		// only if HasExpired reports true.
		DailyDrawingInfo info = unlockedPages.Where(x => x.pageId == page.id).FirstOrDefault();
		if (info == null)
		{
			info = new DailyDrawingInfo();
			info.pageId = page.id;
			unlockedPages.Add(info);
			Save();
		}
		else if (info.HasExpired)
		{
			info.ResetExpiry();
			Save();
		}

	}

	public DailyDrawingInfo GetPageInfo(ColoringBookPage page)
	{
		if (page == null)
		{
			return null;
		}

		return unlockedPages.Where(x => x.pageId == page.id).FirstOrDefault();
	}

	public bool PageUnlocked(ColoringBookPage page)
	{
		return GetPageInfo(page) != null;
	}

	public System.TimeSpan PageTimeRemaining(ColoringBookPage page)
	{
		DailyDrawingInfo info = GetPageInfo(page);
		if (info != null)
		{
			return info.TimeRemaining;
		}
		else
		{
			return new System.TimeSpan(0);
		}
	}

	public ColoringBookPage GetTodaysPage()
	{
		// Reuses the stored page until the daily expiry passes, resolving it by id through
		// AllData.page.
		if (todaysPageId != -1 && !HasExpired)
		{
			return AllData.page(todaysPageId);
		}
		ColoringBookPage page = GetRandomPage();
		if (page == null)
		{
			todaysPageId = -1;
			return null;
		}
		todaysPageId = page.id;
		// On the very first pick the new page counts as viewed, so HasNewPage stays false until a
		// later page is chosen.
		if (lastViewedPageId == -1)
		{
			lastViewedPageId = todaysPageId;
		}
		ResetExpiryDate();
		Save();
		return page;
	}

	public ColoringBookPage GetRandomPage()
	{
		List<ColoringBookPage> pages = new List<ColoringBookPage>();

		ColoringBook book = AllData.Instance.allColoringBooks.dailyPageBook;
		ColoringBookPage firstPage = null;

		foreach (var group in book.groups)
		{
			foreach (var page in group.pages)
			{
				// Remembers the last page that is not yet unlocked, today's page included, as the
				// fallback.
				if (!PageUnlocked(page))
				{
					firstPage = page;
				}

				// skip the same image twice in a row
				if (page.id == todaysPageId || PageUnlocked(page))
				{
					continue;
				}
				pages.Add(page);
			}
		}

		// With no candidate left, the fallback is returned. This can repeat today's page, or be
		// null when every page is unlocked.
		if (pages.Count == 0)
		{
			return firstPage;
		}
		// The int overload excludes the upper bound, so index lies in 0..Count-1.
		int index = UnityEngine.Random.Range(0, pages.Count);
		return pages[index];
	}

	void loadUnlockedPages(JsonArray arr)
	{
		unlockedPages.Clear();
		for (int i = 0; i < arr.size(); i++)
		{
			JsonObject o = arr.getJsonObject(i);
			DailyDrawingInfo drawing = new DailyDrawingInfo();
			drawing.fromJson(o);
			unlockedPages.Add(drawing);
		}
	}

	JsonArray getUnlockedPages()
	{
		JsonArrayBuilder b = SaveData.getJsonFactory().createArrayBuilder();
		for (int i = 0; i < unlockedPages.Count; i++)
		{
			b.add(unlockedPages[i].toJson());
		}
		return b.build();
	}

	public void Save()
	{
		JsonObjectBuilder save = SaveData.getJsonFactory().createObjectBuilder();
		save.add(TODAYS_PAGE_ID, todaysPageId);
		save.add(LAST_VIEWED_PAGE_ID, lastViewedPageId);
		save.add(EXPIRY_DATE_ID, UnityCommon.Util.Utils.TimeSinceEpoch(expiryDate));
		save.add(UNLOCKED_PAGES_ID, getUnlockedPages());
		VFS.SaveStringToFile(PLAYER_PACK_NAME, PLAYER_FOLDER_NAME, SAVE_FILE_NAME, save.build().toString());
	}

	public void Load()
	{
		string content = VFS.LoadStringFromFile(PLAYER_PACK_NAME, PLAYER_FOLDER_NAME, SAVE_FILE_NAME);
		if (content == null)
		{
			return;
		}
		JsonReader reader = JsonReader.createReader(content);
		JsonObject o = reader.readObject();

		todaysPageId = o.getInt(TODAYS_PAGE_ID);
		// Only this key is optional; the other keys must be present in the file.
		if (o.containsKey(LAST_VIEWED_PAGE_ID))
		{
			lastViewedPageId = o.getInt(LAST_VIEWED_PAGE_ID);
		}
		expiryDate = DrawingManager.epoch.AddMilliseconds(o.getJsonNumber(EXPIRY_DATE_ID).longValue());
		loadUnlockedPages(o.getJsonArray(UNLOCKED_PAGES_ID));
	}
}
