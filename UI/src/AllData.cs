/*
 * All the game's content: one asset of the master bundle that DLCManager loads through
 * GlobalLookupManager. It holds the colouring books (the featured, daily-page, event and priority
 * books are among the books), the palettes, and the frames and textures of the framing menu.
 * Pages are found by id; the index also links each group to its book and each page to its group,
 * so that their unlock state can follow the purchases.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DLC;
using UnityCommon.Singleton;

public class AllData : SingletonScriptableObjectWithPath<AllData>
{
	[Serializable]
	public class ColoringBooks
	{
		public List<ColoringBook> books = new List<ColoringBook>();
		public List<ColoringBook> priorityBooks = new List<ColoringBook>();
		public List<ColoringBook> eventBooks = new List<ColoringBook>();
		public ColoringBook featuredBook;
		public ColoringBook dailyPageBook;
		public ColoringBook eventBook;
	}

	[Serializable]
	public class Palettes
	{
		public List<Palette> palettes = new List<Palette>();
	}

	[Serializable]
	public class DrawingFrames
	{
		public List<DrawingFrame> frames = new List<DrawingFrame>();
	}

	[Serializable]
	public class DrawingTextures
	{
		public List<DrawingTexture> textures = new List<DrawingTexture>();
	}

	public ColoringBooks allColoringBooks = new ColoringBooks();
	public Palettes allPalettes = new Palettes();
	public DrawingFrames allDrawingFrames = new DrawingFrames();
	public DrawingTextures allDrawingTextures = new DrawingTextures();

	private Dictionary<int, ColoringBookPage> pages_;

	// null for an unknown id
	public static ColoringBookPage page(int id)
	{
		ColoringBookPage found;
		Instance.Link().TryGetValue(id, out found);
		return found;
	}

	// Loads the asset and makes it the instance; a failed load leaves the instance as it was.
	public static IEnumerator Load(AllDataRef dataRef)
	{
		var request = GlobalLookupManager.Instance.LoadObjectAsync<AllData>(dataRef);
		bool waiting = true;
		request.ManagedWait((objref, o) => { waiting = false; });
		while (waiting)
		{
			yield return null;
		}
		if (request.ResultObject == null)
		{
			SOLVEDEXDebug.LogError("AllData failed to load: " + request.error);
			yield break;
		}
		request.ResultObject.Link();
		Instance = request.ResultObject;
	}

	// The page index, built once.
	private Dictionary<int, ColoringBookPage> Link()
	{
		if (pages_ == null)
		{
			pages_ = new Dictionary<int, ColoringBookPage>();
			foreach (ColoringBook book in allColoringBooks.books)
			{
				foreach (ColoringBookGroup group in book.groups)
				{
					group.book = book;
					foreach (ColoringBookPage p in group.pages)
					{
						p.group = group;
						pages_[p.id] = p;
					}
				}
			}
		}
		return pages_;
	}
}

[Serializable]
public class AllDataRef : ObjectRef<AllData> { }
