/*
 * A palette (an asset) of brushes; one without a product is free, one with a product is unlocked
 * by buying it or the buy-all. Frames and background textures are what the framing menu offers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DLC;
using Game;

public class Palette : ScriptableObject
{
	public int id;
	public string title;
	public string storeItemId;
	public List<Brush> brushes = new List<Brush>();

	public List<Brush> GetAllBrushes()
	{
		return new List<Brush>(brushes);
	}

	public bool Unlocked()
	{
		StoreInventory inventory = StoreInventory.Instance;
		return string.IsNullOrEmpty(storeItemId) || inventory.HasBuyAll() || inventory.ItemPurchased(storeItemId);
	}
}

[Serializable]
public class DrawingFrame
{
	public int id;
	public SpriteRef iconRef = new SpriteRef();
	public SpriteRef frameRef = new SpriteRef();
}

[Serializable]
public class DrawingTexture
{
	public int id;
	public SpriteRef iconRef = new SpriteRef();
	public TextureRef textureRef = new TextureRef();
}
