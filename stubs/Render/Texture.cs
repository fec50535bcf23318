// Stand-in for the engine's Texture, Texture2D and RenderTexture: sizes, settings and (for
// Texture2D) pixels kept in memory; nothing is uploaded or drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Depth = 1,
        ARGBHalf = 2,
        ARGB4444 = 5,
        Default = 7,
        DefaultHDR = 9,
        BGRA32 = 20
    }

    public enum RenderTextureReadWrite
    {
        Default = 0,
        Linear = 1,
        sRGB = 2
    }

    public class Texture : Object
    {
        private static long nextNativePointer = 1;

        private IntPtr nativePointer;

        public int width { get; protected set; }

        public int height { get; protected set; }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        public uint updateCount { get; private set; }

        public IntPtr GetNativeTexturePtr()
        {
            if (nativePointer == IntPtr.Zero)
            {
                nativePointer = new IntPtr(nextNativePointer++);
            }
            return nativePointer;
        }

        public void IncrementUpdateCount()
        {
            updateCount++;
        }

        /// <summary>
        /// Drops the texture's hardware resource; the next GetNativeTexturePtr makes a new one.
        /// </summary>
        protected void ReleaseNative()
        {
            nativePointer = IntPtr.Zero;
        }
    }

    public class Texture2D : Texture
    {
        private readonly Color[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        /// <summary>
        /// Coordinates outside the texture wrap around (the engine's default Repeat wrap mode).
        /// </summary>
        public Color GetPixel(int x, int y)
        {
            x = ((x % width) + width) % width;
            y = ((y % height) + height) % height;
            return pixels[y * width + x];
        }

        public void SetPixel(int x, int y, Color color)
        {
            x = ((x % width) + width) % width;
            y = ((y % height) + height) % height;
            pixels[y * width + x] = color;
        }

        /// <summary>
        /// Uploads the pixels to the graphics card; there is none here, and GetPixel reads the
        /// pixels kept in memory.
        /// </summary>
        public void Apply()
        {
        }
    }

    public class RenderTexture : Texture
    {
        private static readonly List<RenderTexture> temporaryPool = new List<RenderTexture>();

        public RenderTexture(int width, int height, int depth)
            : this(width, height, depth, RenderTextureFormat.Default, RenderTextureReadWrite.Default)
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
            : this(width, height, depth, format, RenderTextureReadWrite.Default)
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format;
        }

        public static RenderTexture active { get; set; }

        public int depth { get; set; }

        public RenderTextureFormat format { get; set; }

        public bool autoGenerateMips { get; set; } = true;

        public void Release()
        {
            ReleaseNative();
        }

        /// <summary>
        /// A released temporary texture of the same size and format if there is one, else a new one.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default)
        {
            for (int i = 0; i < temporaryPool.Count; i++)
            {
                RenderTexture pooled = temporaryPool[i];
                if (pooled.width == width && pooled.height == height && pooled.depth == depthBuffer && pooled.format == format)
                {
                    temporaryPool.RemoveAt(i);
                    return pooled;
                }
            }
            return new RenderTexture(width, height, depthBuffer, format);
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp != null && !temporaryPool.Contains(temp))
            {
                temporaryPool.Add(temp);
            }
        }
    }
}
