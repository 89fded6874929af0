/*
 * Draws a Dump button that, when clicked, collects every loaded Texture2D and Sprite. It drops the
 * textures named after a packed sprite and writes the rest as CSV rows to loaded_textures.csv
 * under the persistent data path.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
public class DumpTextures : MonoBehaviour {
    void OnGUI()
    {
        if(GUI.Button(new Rect(0,0,100,50), "Dump"))
        {
            Texture2D[] textures = Resources.FindObjectsOfTypeAll<Texture2D>();
            Sprite[] sprites = Resources.FindObjectsOfTypeAll<Sprite>();
            
            List<Texture2D> loneSprites = new List<Texture2D>();
            foreach(var sprite in sprites)
            {
                if(sprite.packed)
                {
                    // The match is by exact name, and the first texture with that name wins.
                    Texture2D tex = System.Array.Find(textures, (x)=>{return x.name.CompareTo(sprite.name) == 0;});
                    if(tex != null && !loneSprites.Contains(tex))
                    loneSprites.Add(tex);
                }
            }
            List<Texture2D> atlasTextures = new List<Texture2D>();
            foreach(var tex in textures)
            {
                if(!loneSprites.Contains(tex))
                atlasTextures.Add(tex);
            }
            // FileMode.Create overwrites the file on every click.
            using(FileStream fstr = new FileStream(string.Format("{0}/loaded_textures.csv", Application.persistentDataPath), FileMode.Create, FileAccess.Write, FileShare.None))
            {
                using(var str = new StreamWriter(fstr))
                {
                    for(int i = 0; i < atlasTextures.Count; ++i)
                    {
                        var tex = atlasTextures[i];
                        if(tex.name.Contains("-fmt")) 
                        continue;
                        // The index column is the position in atlasTextures, so skipped "-fmt"
                        // rows leave gaps; the format is written both as a name and as its integer
                        // value.
                        str.WriteLine(string.Format("texture,{0},{1},{2},{3},{4},{5}", i, tex.width, tex.height, tex.format, tex.name, (int)tex.format)); 
                    }
                }
            }
        } 
    }
}
