/*
 * The colouring books: a book (an asset) holds groups of pages. A page is FREE when marked free,
 * PURCHASED when its group is unlocked (the group's or the book's product is bought, or the
 * buy-all), UNLOCKED when DailyDrawingData has unlocked it as a daily page, and PREMIUM otherwise.
 * The links from page to group and from group to book are set by AllData's page index.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DLC;
using Game;

public class ColoringBook : ScriptableObject
{
	public int id;
	public string title;
	public string storeItemId;
	public SpriteRef iconRef = new SpriteRef();
	public Color accentColor = Color.white;
	public List<ColoringBookGroup> groups = new List<ColoringBookGroup>();

	// The bundle of the book's pages; empty for a book without pages.
	public string GetBundleId()
	{
		foreach (ColoringBookGroup group in groups)
		{
			if (group.pages.Count > 0)
			{
				return group.pages[0].assetBundleId;
			}
		}
		return string.Empty;
	}
}

[Serializable]
public class ColoringBookGroup
{
	public string title;
	public string storeItemId;
	public List<ColoringBookPage> pages = new List<ColoringBookPage>();
	internal ColoringBook book;

	public bool Unlocked()
	{
		StoreInventory inventory = StoreInventory.Instance;
		return inventory.HasBuyAll() || inventory.ItemPurchased(storeItemId) || (book != null && inventory.ItemPurchased(book.storeItemId));
	}
}

[Serializable]
public class ColoringBookPage
{
	public enum PageState
	{
		FREE,
		UNLOCKED,
		PURCHASED,
		PREMIUM
	}

	public int id;
	public string name;
	public bool free;
	public string assetBundleId;
	public TextureRef imageRef = new TextureRef();
	public TextureRef pixelMapRef = new TextureRef();
	internal ColoringBookGroup group;

	public PageState GetState()
	{
		if (free)
		{
			return PageState.FREE;
		}
		if (group != null ? group.Unlocked() : StoreInventory.Instance.HasBuyAll())
		{
			return PageState.PURCHASED;
		}
		return DailyDrawingData.Instance.PageUnlocked(this) ? PageState.UNLOCKED : PageState.PREMIUM;
	}
}
