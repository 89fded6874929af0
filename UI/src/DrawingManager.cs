/*
 * Keeps the player's saved drawings grouped by page id. Save writes their JSON list and each
 * drawing's image, and Load rebuilds the groups from the save file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using javax.json;
using UnityEngine;
using UnityCommon;

public class DrawingManager
{
	private const string PLAYER_PACK_NAME = "playerState";
	private const string PLAYER_FOLDER_NAME = "player";
	private const string SAVE_FILE_NAME = "drawings.sav";
	/// <summary>
	/// Maps each page id to that page's drawings. Lists can become empty after deletions and are
	/// then skipped on save.
	/// </summary>
	private Dictionary<int, List<UserDrawing>> userDrawings;
	private static DrawingManager Instance_ = null;

	public DrawingManager()
	{
		userDrawings = new Dictionary<int, List<UserDrawing>>();
	}

	public static string SAVE_DIRECTORY { get { return string.Format("{0}/drawings", UnityEngine.Application.persistentDataPath); } }
	public static DrawingManager Instance { get { if (Instance_ == null) { Instance_ = new DrawingManager(); } return Instance_; } }

	public void AddUserDrawing(UserDrawing drawing)
	{
		// Creates the page's list on first use.
		if (!userDrawings.ContainsKey(drawing.pageId))
		{
			userDrawings.Add(drawing.pageId, new List<UserDrawing>());
		}
		userDrawings[drawing.pageId].AddUnique(drawing);
	}

	public void SaveUserDrawing(UserDrawing drawing)
	{
		drawing.lastModified = DateTime.UtcNow;
		AddUserDrawing(drawing);
		Save();
	}

	public bool DeleteUserDrawing(UserDrawing drawing)
	{
		// When a save path exists, removes the image, the thumbnail and, if it is now empty, the
		// page folder.
		if (drawing.FullSavePath != null)
		{
			if (File.Exists(drawing.FullSavePath))
			{
				File.Delete(drawing.FullSavePath);
			}

			if (File.Exists(drawing.FullThumbPath))
			{
				File.Delete(drawing.FullThumbPath);
			}

			string directoryPath = Directory.GetParent(drawing.FullSavePath).FullName;
			if (Directory.Exists(directoryPath))
			{
				if (Directory.GetFiles(directoryPath).Length == 0)
				{
					Directory.Delete(directoryPath);
				}
			}
		}

		// Expects the drawing's page id to be a key already. Save runs only if the drawing was
		// actually in the list.
		bool retVal = userDrawings[drawing.pageId].Remove(drawing);
		if (retVal)
		{
			Save();
		}
		return retVal;
	}

	public UserDrawing CreateUserDrawing(ColoringBookPage page)
	{
		return new UserDrawing(page);
	}

	public List<UserDrawing> GetUserDrawings(ColoringBookPage page)
	{
		if (userDrawings.ContainsKey(page.id))
		{
			// Returns the stored list itself, so changes to it change the manager's state. Returns
			// null when the page has no drawings.
			return userDrawings[page.id];
		}
		return null;
	}

	public List<UserDrawing> GetAllUserDrawings()
	{
		List<UserDrawing> all = new List<UserDrawing>();
		foreach (var key in userDrawings.Keys)
		{
			all.AddRange(userDrawings[key]);
		}
		return all;
	}

	public void Save()
	{
		JsonArrayBuilder builder = SaveData.getJsonFactory().createArrayBuilder();
		foreach (var key in userDrawings.Keys)
		{
			if (userDrawings[key].Count == 0)
			{
				continue;
			}
			foreach (var drawing in userDrawings[key])
			{
				if (drawing.savePath == null)
				{
					// Unsaved drawings get a random png name in a folder named by the page id
					// padded to three digits. For example, page 7 gives 007/<random>.png.
					string name = Path.ChangeExtension(Path.GetRandomFileName(), "png");
					string path = string.Format("{0:D3}/{1}", drawing.pageId, name);
					drawing.savePath = path;
				}
				builder.add(drawing.toJson());
				// Every drawing writes its image on each Save, not only the new ones.
				drawing.SaveImage();
			}
		}
		VFS.SaveStringToFile(PLAYER_PACK_NAME, PLAYER_FOLDER_NAME, SAVE_FILE_NAME, builder.build().toString());
	}

	public void Load()
	{
		string content = VFS.LoadStringFromFile(PLAYER_PACK_NAME, PLAYER_FOLDER_NAME, SAVE_FILE_NAME);
		if (content == null)
		{
			return;
		}
		JsonReader reader = JsonReader.createReader(content);
		JsonArray arr = reader.readArray();
		for (int i = 0; i < arr.size(); i++)
		{
			JsonObject o = arr.getJsonObject(i);
			UserDrawing drawing = new UserDrawing(o);
			AddUserDrawing(drawing);
		}
	}

	/// <summary>
	/// Unix epoch in UTC. DailyDrawingData decodes its stored millisecond times from it.
	/// </summary>
	public static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
}
