// Stand-in for Unity's engine API (UnityEngine), which can't run here: the value types, textures and
// drawing that the project's code calls, and no more. Pixels are kept bottom row first, as Unity does.
using System;
using System.Collections.Generic;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine {
    public class Object {
    }

    public struct Vector2 {
        public float x;
        public float y;
        public static Vector2 zero = new Vector2(0, 0);

        public Vector2(float x, float y) {
            this.x = x;
            this.y = y;
        }

        public static Vector2 operator +(Vector2 a, Vector2 b) {
            return new Vector2(a.x + b.x, a.y + b.y);
        }

        public static Vector2 operator -(Vector2 a, Vector2 b) {
            return new Vector2(a.x - b.x, a.y - b.y);
        }
    }

    public struct Vector4 {
        public float x;
        public float y;
        public float z;
        public float w;
        public static Vector4 zero = new Vector4(0, 0, 0, 0);

        public Vector4(float x, float y, float z, float w) {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }
    }

    public struct Color {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a) {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color clear {
            get { return new Color(0, 0, 0, 0); }
        }
    }

    public struct Rect {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height) {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public Rect(Rect source) : this(source.x, source.y, source.width, source.height) {
        }

        public float xMin { get { return x; } }
        public float yMin { get { return y; } }
        public float xMax { get { return x + width; } }
        public float yMax { get { return y + height; } }

        public bool Contains(Vector2 point) {
            return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
        }

        /// <summary>
        /// Prints plain float values, so 0 shows as 0 and negative zero as -0, where Unity's Rect
        /// prints two decimals, as in x:0.00. The window tests match this exact text.
        /// </summary>
        public override string ToString() {
            return string.Format("(x:{0}, y:{1}, width:{2}, height:{3})", x, y, width, height);
        }
    }

    public enum TextureFormat {
        ARGB32 = 5
    }

    public class Texture : Object {
        public int width { get; private set; }
        public int height { get; private set; }
        // Row by row from the bottom row up.
        Color[] pixels;

        protected Texture(int width, int height) {
            Resize(width, height);
        }

        protected void Resize(int width, int height) {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight) {
            Color[] colors = new Color[blockWidth * blockHeight];
            for (int row = 0; row < blockHeight; row++) {
                Array.Copy(pixels, (y + row) * width + x, colors, row * blockWidth, blockWidth);
            }
            return colors;
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors) {
            for (int row = 0; row < blockHeight; row++) {
                Array.Copy(colors, row * blockWidth, pixels, (y + row) * width + x, blockWidth);
            }
        }
    }

    public class RenderTexture : Texture {
        public static RenderTexture active;

        /// <summary>
        /// The depth argument is ignored here, where Unity gives the texture a depth buffer of that
        /// many bits.
        /// </summary>
        public RenderTexture(int width, int height, int depth) : base(width, height) {
        }

        // The pixels are managed memory here: there is no GPU memory to free.
        public void Release() {
        }
    }

    public class Texture2D : Texture {
        public Texture2D(int width, int height) : base(width, height) {
        }

        /// <summary>
        /// The format and mipChain arguments are ignored: pixels stay Color values and no mip
        /// levels are made, where Unity builds a mip chain when mipChain is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : base(width, height) {
        }

        public bool LoadImage(byte[] data) {
            ImageResult image;
            try {
                image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception) {
                return false;
            }
            Resize(image.Width, image.Height);
            byte[] rgba = image.Data;
            for (int row = 0; row < height; row++) {
                Color[] line = new Color[width];
                for (int i = 0, o = (height - 1 - row) * width * 4; i < width; i++, o += 4) {
                    line[i] = new Color(rgba[o] / 255f, rgba[o + 1] / 255f, rgba[o + 2] / 255f, rgba[o + 3] / 255f);
                }
                SetPixels(0, row, width, 1, line);
            }
            return true;
        }

        public void ReadPixels(Rect source, int destX, int destY) {
            int w = (int)source.width;
            int h = (int)source.height;
            SetPixels(destX, destY, w, h, RenderTexture.active.GetPixels((int)source.x, (int)source.y, w, h));
        }

        // Pixels are set in place, so there is nothing to upload.
        public void Apply() {
        }

        public byte[] EncodeToPNG() {
            byte[] rgba = new byte[width * height * 4];
            for (int row = 0; row < height; row++) {
                Color[] line = GetPixels(0, row, width, 1);
                for (int i = 0, o = (height - 1 - row) * width * 4; i < width; i++, o += 4) {
                    rgba[o] = ToByte(line[i].r);
                    rgba[o + 1] = ToByte(line[i].g);
                    rgba[o + 2] = ToByte(line[i].b);
                    rgba[o + 3] = ToByte(line[i].a);
                }
            }
            using (MemoryStream png = new MemoryStream()) {
                new ImageWriter().WritePng(rgba, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, png);
                return png.ToArray();
            }
        }

        static byte ToByte(float value) {
            return (byte)Math.Round(Math.Clamp(value, 0f, 1f) * 255);
        }
    }

    public static class GL {
        // The pixel matrix as the rect from (left, bottom) to (right, top); null draws in the render
        // texture's own pixels.
        internal static Rect? matrix;
        static Stack<Rect?> saved = new Stack<Rect?>();

        public static void PushMatrix() {
            saved.Push(matrix);
        }

        public static void PopMatrix() {
            matrix = saved.Pop();
        }

        public static void LoadPixelMatrix(float left, float right, float bottom, float top) {
            matrix = new Rect(left, bottom, right - left, top - bottom);
        }

        // Fills the active render texture with the colour; there is no depth buffer.
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) {
            if (clearColor) {
                RenderTexture target = RenderTexture.active;
                Color[] colors = new Color[target.width * target.height];
                Array.Fill(colors, backgroundColor);
                target.SetPixels(0, 0, target.width, target.height, colors);
            }
        }
    }

    public static class Graphics {
        // A plain copy of the texture's pixels, upright, to where rect lies in the active render
        // texture under the pixel matrix.
        public static void DrawTexture(Rect screenRect, Texture texture) {
            RenderTexture target = RenderTexture.active;
            Rect m = GL.matrix ?? new Rect(0, 0, target.width, target.height);
            float scaleY = target.height / m.height;
            int x = (int)((screenRect.xMin - m.x) * target.width / m.width);
            int y = (int)Math.Min((screenRect.yMin - m.y) * scaleY, (screenRect.yMax - m.y) * scaleY);
            // The texture is copied at its own pixel size whatever size screenRect has, where
            // Unity stretches it over the rect. A texture reaching past the target's edge makes
            // the copy throw instead of being cut off.
            target.SetPixels(x, y, texture.width, texture.height, texture.GetPixels(0, 0, texture.width, texture.height));
        }
    }
}
