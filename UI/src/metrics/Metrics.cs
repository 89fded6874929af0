/*
 * The analytics event names that the menus and the ad code log, and the helpers they log with.
 * Events go on to UnityMetricsManager.
 */
using System;
using System.Collections.Generic;

namespace Metrics
{
	/// <summary>
	/// These string values, not the constant names, are the event ids passed to
	/// UnityMetricsManager. Changing a value makes later events appear under a new name in the
	/// logged data.
	/// </summary>
	public static class EventNames
	{
		public const string INIT_LIBRARY_MENU = "init_library_menu";
		public const string LIBRARY_LOAD_BOOK = "library_load_book";
		public const string LIBRARY_CLICK_PAGE = "library_click_page";
		public const string LIBRARY_NEW_PAGE = "library_new_page";
		public const string LIBRARY_CONTINUE_PAGE = "library_continue_page";
		public const string LIBRARY_SHARE_PAGE = "library_share_page";
		public const string INIT_GALLERY_MENU = "init_gallery_menu";
		public const string GALLERY_NEW_PAGE = "gallery_new_page";
		public const string GALLERY_CONTINUE_PAGE = "gallery_continue_page";
		public const string GALLERY_SHARE_PAGE = "gallery_share_page";
		public const string GALLERY_DELETE_PAGE = "gallery_delete_page";
		public const string INIT_DRAWING_MENU = "init_drawing_menu";
		public const string DRAWING_AD_DISMISS = "drawing_ad_dismiss";
		public const string FILL_CHANGED = "fill_changed";
		public const string BRUSH_CHANGED = "brush_changed";
		public const string PALETTE_CHANGED = "palette_changed";
		public const string UNDO = "undo";
		public const string DRAWING_CLOSED = "drawing_closed";
		public const string DRAWING_PAUSED = "drawing_paused";
		public const string INIT_FRAMING_MENU = "init_framing_menu";
		public const string FRAMING_SHARE_START = "framing_share_start";
		public const string SHARE_PLATFORM_CLICK = "share_platform_click";
		public const string AD_SHOW = "ad_show";
		public const string AD_DISMISS = "ad_dismiss";
		public const string AD_FAIL = "ad_fail";
	}

	public static class MetricsManager
	{
		// An ad event carries the placement, the network and the ad SDK's event name, with any extra data.
		public static void LogAdEvent(string eventId, string placement, string network, string eventName, Dictionary<string, string> extra = null)
		{
			// The copy keeps the caller's dictionary unchanged. The three keys set below overwrite
			// any keys of the same name in extra: for example, extra {"placement": "x", "reward":
			// "5"} is logged with the placement argument in place of "x", and with "reward" kept.
			Dictionary<string, string> data = extra == null ? new Dictionary<string, string>() : new Dictionary<string, string>(extra);
			data["placement"] = placement;
			data["network"] = network;
			data["event_name"] = eventName;
			metrics.UnityMetricsManager.LogEvent(eventId, data);
		}

		// Seconds since 1970-01-01 UTC.
		public static long ConvertToUnixTimestamp(DateTime time)
		{
			// The subtraction ignores DateTime.Kind, so a local time comes out shifted by its UTC
			// offset. The cast drops fractional seconds toward zero: 1.9 s gives 1, and -1.5 s
			// gives -1.
			return (long)(time - DrawingManager.epoch).TotalSeconds;
		}
	}
}
