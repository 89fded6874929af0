/*
 * Stand-in for the Unity engine's textures and graphics: Texture, Texture2D with real RGBA pixels
 * (row 0 is the bottom row, as in Unity), RenderTexture with a pixel buffer, Graphics.Blit, Sprite,
 * Material, and Camera.targetTexture. Nothing is drawn: a camera's target stays blank. PNG and JPG
 * are encoded and decoded with SkiaSharp.
 */
using System;
using System.Collections.Generic;
using SkiaSharp;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

    public enum FilterMode { Point, Bilinear, Trilinear }

    public class Texture : Object
    {
        protected Texture() { }

        internal Color32[] pixels_ = new Color32[0];

        public int width { get; private set; }
        public int height { get; private set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        internal void Allocate(int w, int h) { width = w; height = h; pixels_ = new Color32[w * h]; }

        internal Color32 Texel(int x, int y) { return pixels_[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)]; }

        /// <summary>Colour at (u, v) in 0..1 (v = 0 at the bottom) by the filter mode; edges clamp.</summary>
        internal Color32 Sample(float u, float v)
        {
            if (filterMode == FilterMode.Point) return Texel((int)Math.Floor(u * width), (int)Math.Floor(v * height));
            float fx = u * width - 0.5f, fy = v * height - 0.5f;
            int x0 = (int)Math.Floor(fx), y0 = (int)Math.Floor(fy);
            Color bottom = Color.Lerp(Texel(x0, y0), Texel(x0 + 1, y0), fx - x0);
            Color top = Color.Lerp(Texel(x0, y0 + 1), Texel(x0 + 1, y0 + 1), fx - x0);
            return Color.Lerp(bottom, top, fy - y0);
        }

        protected internal override Object CloneAsset()
        {
            Texture clone = (Texture)base.CloneAsset();
            clone.pixels_ = (Color32[])pixels_.Clone();
            return clone;
        }
    }

    public class Texture2D : Texture
    {
        public TextureFormat format { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            format = textureFormat;
            Allocate(width, height);
        }

        public Color GetPixel(int x, int y) { return Texel(x, y); }
        public Color[] GetPixels() { return Array.ConvertAll(pixels_, c => (Color)c); }
        public Color32[] GetPixels32() { return (Color32[])pixels_.Clone(); }

        public void SetPixels(Color[] colors)
        {
            for (int i = 0; i < pixels_.Length; i++) pixels_[i] = colors[i];
        }

        public void SetPixels32(Color32[] colors) { Array.Copy(colors, pixels_, pixels_.Length); }

        /// <summary>Pixels live in memory only, so there is nothing to upload.</summary>
        public void Apply() { }

        /// <summary>New size; the contents are cleared.</summary>
        public bool Resize(int width, int height) { Allocate(width, height); return true; }

        /// <summary>Copies the source rectangle of RenderTexture.active to (destX, destY); the screen (no active target) is blank.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture src = RenderTexture.active;
            if (src == null) return;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x, sy = (int)source.y + y, dx = destX + x, dy = destY + y;
                    if ((uint)sx < src.width && (uint)sy < src.height && (uint)dx < width && (uint)dy < height)
                        pixels_[dy * width + dx] = src.pixels_[sy * src.width + sx];
                }
        }

        public byte[] EncodeToPNG() { return Encode(SKEncodedImageFormat.Png, 100); }
        public byte[] EncodeToJPG(int quality) { return Encode(SKEncodedImageFormat.Jpeg, quality); }

        private byte[] Encode(SKEncodedImageFormat type, int quality)
        {
            byte[] rgba = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    Color32 c = pixels_[y * width + x];
                    int o = ((height - 1 - y) * width + x) * 4; // images store the top row first
                    rgba[o] = c.r; rgba[o + 1] = c.g; rgba[o + 2] = c.b; rgba[o + 3] = c.a;
                }
            SKImageInfo info = new SKImageInfo(width, height, SKColorType.Rgba8888, SKAlphaType.Unpremul);
            using (SKImage image = SKImage.FromPixelCopy(info, rgba))
            using (SKData data = image.Encode(type, quality))
                return data.ToArray();
        }

        /// <summary>Decodes a PNG or JPG into this texture, which takes the image's size; false if the data is no image.</summary>
        public bool LoadImage(byte[] data)
        {
            using (SKCodec codec = SKCodec.Create(SKData.CreateCopy(data)))
            {
                if (codec == null) return false;
                SKImageInfo info = new SKImageInfo(codec.Info.Width, codec.Info.Height, SKColorType.Rgba8888, SKAlphaType.Unpremul);
                byte[] rgba;
                SKCodecResult result = codec.GetPixels(info, out rgba);
                if (result != SKCodecResult.Success && result != SKCodecResult.IncompleteInput) return false;
                format = codec.EncodedFormat == SKEncodedImageFormat.Jpeg ? TextureFormat.RGB24 : TextureFormat.ARGB32;
                Allocate(info.Width, info.Height);
                for (int y = 0; y < height; y++)
                    for (int x = 0; x < width; x++)
                    {
                        int o = ((height - 1 - y) * width + x) * 4;
                        pixels_[y * width + x] = new Color32(rgba[o], rgba[o + 1], rgba[o + 2], rgba[o + 3]);
                    }
                return true;
            }
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth) { Allocate(width, height); }

        public static RenderTexture GetTemporary(int width, int height) { return new RenderTexture(width, height, 0); }
        public static void ReleaseTemporary(RenderTexture temp) { DestroyImmediate(temp); }
    }

    public static class Graphics
    {
        /// <summary>Scales source into dest, sampled by the source's filter mode; dest becomes the active target.</summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
            RenderTexture.active = dest;
            if (dest == null) return;
            for (int y = 0; y < dest.height; y++)
                for (int x = 0; x < dest.width; x++)
                    dest.pixels_[y * dest.width + x] = source.Sample((x + 0.5f) / dest.width, (y + 0.5f) / dest.height);
        }
    }

    public class Sprite : Object
    {
        private Sprite() { }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        /// <summary>In pixels from the rect's bottom-left corner.</summary>
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }
        /// <summary>Stand-in sprites are never packed into an atlas.</summary>
        public bool packed { get { return false; } }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit };
        }
    }

    public class Material : Object
    {
        private Dictionary<string, Texture> textures_ = new Dictionary<string, Texture>();

        /// <summary>For the stand-in's own default materials.</summary>
        internal Material() { }

        public Texture GetTexture(string name) { Texture t; textures_.TryGetValue(name, out t); return t; }
        public void SetTexture(string name, Texture value) { textures_[name] = value; }

        protected internal override Object CloneAsset()
        {
            Material clone = (Material)base.CloneAsset();
            clone.textures_ = new Dictionary<string, Texture>(textures_);
            return clone;
        }
    }

    public partial class Camera
    {
        public RenderTexture targetTexture { get; set; }
    }
}
