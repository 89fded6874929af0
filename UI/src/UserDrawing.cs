/*
 * Holds one saved coloring drawing: its page id, full texture, thumbnail, last-modified time and
 * relative save path, which go to and from JSON on top of the base class's fields. Setting
 * savePath derives the absolute image path under DrawingManager.SAVE_DIRECTORY and a sibling
 * "_thumb.png" path. SaveImage writes both PNGs when the drawing is dirty, and the two load
 * coroutines read them back from those paths. The Update and Unload methods destroy a texture they
 * replace or drop.
 */
using System;
using System.Collections;

public class UserDrawing : SaveDataBase
{
    private const string PAGE_ID = "page_id";
    private const string IMAGE_PATH_ID = "image_path";
    private const string LAST_MODIFIED_ID = "last_modified";

    public int pageId;
    public UnityEngine.Texture2D texture;
    public UnityEngine.Texture2D thumbnail;
    public DateTime lastModified;

    private bool dirty = false;
    public bool IsDirty{
        get { return dirty; }
    }
    private bool saving = false;
    public bool IsSaving
    {
        get { return saving; }
    }

    private string savePath_;
    public string savePath
    {
        get { return savePath_; }
        // Both full paths are recomputed on every set. For example, "d/p1.png" gives FullSavePath
        // "<SAVE_DIRECTORY>/d/p1.png" and FullThumbPath "<SAVE_DIRECTORY>/d/p1_thumb.png".
        set {
            savePath_ = value;
            fullSavePath_ = System.String.Format("{0}/{1}", DrawingManager.SAVE_DIRECTORY, savePath_);
            fullThumbPath_ = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(FullSavePath), System.IO.Path.GetFileNameWithoutExtension(FullSavePath)) + "_thumb.png";
        }
    }

    private string fullSavePath_;
    public string FullSavePath
    {
        get { return fullSavePath_; }
    }

    private string fullThumbPath_;
    public string FullThumbPath
    {
        get { return fullThumbPath_; }
    }

    public UserDrawing(ColoringBookPage page)
    {
        pageId = page.id;
        // savePath is not set here, so the full paths stay unset until it is assigned, and it has
        // to be assigned before saving or loading.
        lastModified = DrawingManager.epoch;
    }

    public UserDrawing(javax.json.JsonObject obj)
    {
        fromJson(obj);
    }

    public void SetDirty()
    {
        dirty = true;
    }

    /// <summary>
    /// A different texture destroys the previous one first, while the same reference is kept.
    /// Either way the drawing becomes dirty.
    /// </summary>
    public void UpdateTexture(UnityEngine.Texture2D texture)
    {
        if (this.texture != texture)
        {
            UnloadImage();
        }

        this.texture = texture;
        dirty = true;
    }

    public void UpdateThumbnail(UnityEngine.Texture2D thumbnail)
    {
        if (this.thumbnail != thumbnail)
        {
            UnloadThumbnail();
        }

        this.thumbnail = thumbnail;
        dirty = true;
    }


    public override javax.json.JsonObjectBuilder buildJson()
    {
        javax.json.JsonObjectBuilder objectBuilder = base.buildJson();

        objectBuilder.add(PAGE_ID, pageId);
        objectBuilder.add(IMAGE_PATH_ID, savePath);
        objectBuilder.add(LAST_MODIFIED_ID, UnityCommon.Util.Utils.TimeSinceEpoch(lastModified));

        return objectBuilder;
    }

    public override void fromJson(javax.json.JsonObject json)
    {
        pageId = json.getInt(PAGE_ID);
        // Assigning through the property also rebuilds FullSavePath and FullThumbPath.
        savePath = json.getString(IMAGE_PATH_ID);
        // The stored number is read back as milliseconds after DrawingManager.epoch.
        lastModified = DrawingManager.epoch.AddMilliseconds(json.getJsonNumber(LAST_MODIFIED_ID).longValue());
    }


    public void SaveImage()
    {
        // The method returns early when nothing changed or when a save is still in progress.
        if (!dirty || saving)
            return;

        UpdateThumbnail(texture.CreateResizedTexture(256, 256));
        // UpdateThumbnail sets dirty, so dirty has to be cleared after the 256x256 thumbnail is
        // made or the drawing would stay dirty.
        dirty = false;
        saving = true;

        var dirName = System.IO.Path.GetDirectoryName(FullSavePath);
        if (!System.IO.Directory.Exists(dirName))
        {
            System.IO.Directory.CreateDirectory(dirName);
        }

        try
        {
            using (var f = new System.IO.FileStream(FullSavePath, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None, 4096, true))
            {
                byte[] bytes = texture.EncodeToPNG();
                // Calling EndWrite straight away blocks until the write finishes, so the image is
                // fully written before the thumbnail file is opened.
                f.EndWrite(f.BeginWrite(bytes, 0, bytes.Length, null, null));
            }
            using (var f = new System.IO.FileStream(FullThumbPath, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None, 4096, true))
            {
                byte[] bytes = thumbnail.EncodeToPNG();
                // saving ends once the last write has
                f.EndWrite(f.BeginWrite(bytes, 0, bytes.Length, EndWriteCallback, null));
            }
        }
        catch (System.IO.IOException e)
        {
            // not saved: the next save writes it again
            dirty = true;
            saving = false;
            UnityEngine.Debug.LogError("Failed to save drawing " + FullSavePath + "\n" + e.Message);
        }
    }


    private void EndWriteCallback(IAsyncResult e)
    {
        if (e.IsCompleted)
        {
            saving = false;
        }
    }


    public IEnumerator LoadImageAsync()
    {
        // DirectoryInfo is used only for its absolute FullName and its file Name. If the file is
        // missing, the coroutine ends and leaves the texture unchanged.
        System.IO.DirectoryInfo info = new System.IO.DirectoryInfo(FullSavePath);
        if (!System.IO.File.Exists(info.FullName))
            yield break;

        UnityEngine.WWW www = new UnityEngine.WWW("file://" + info.FullName);
        // The coroutine polls at the end of each frame until the request finishes.
        while(!www.isDone)
        {
            yield return new UnityEngine.WaitForEndOfFrame();
        }
        yield return www;
        texture = www.texture;
        texture.name = "user_texture (" + info.Name + ")";
        www.Dispose();
    }
    public IEnumerator LoadThumbnailAsync()
    {
        System.IO.DirectoryInfo info = new System.IO.DirectoryInfo(FullThumbPath);
        if (!System.IO.File.Exists(info.FullName))
            yield break;

        UnityEngine.WWW www = new UnityEngine.WWW("file://" + info.FullName);
        while(!www.isDone)
        {
            yield return new UnityEngine.WaitForEndOfFrame();
        }
        yield return www;
        thumbnail = www.texture;
        thumbnail.name = "user_thumbnail (" + info.Name + ")";
        www.Dispose();
    }

    /// <summary>
    /// Destroy frees the Texture2D object, and the field is cleared so that later checks see no
    /// image.
    /// </summary>
    public void UnloadImage()
    {
        if (texture != null)
        {
            UnityEngine.Object.Destroy(texture);
            texture = null;
        }
    }

    public void UnloadThumbnail()
    {
        if (thumbnail != null)
        {
            UnityEngine.Object.Destroy(thumbnail);
            thumbnail = null;
        }
    }
}
