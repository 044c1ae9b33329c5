// A plain stand-in for the Unity engine with no renderer: lights and cameras as on/off parts,
// textures that hold real pixels (row 0 at the bottom), JPEG through System.Drawing, and gizmos
// printed a line a call.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class Camera : Behaviour
    {
        public RenderTexture targetTexture { get; set; }
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);

        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main => Player.objects.Where(o => o.tag == "MainCamera")
            .Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);
    }

    public class MeshRenderer : Component
    {
    }

    public enum TextureFormat
    {
        RGB24,
        RGBA32
    }

    public enum RenderTextureFormat
    {
        ARGB32
    }

    public class Texture : Object
    {
        internal Color[] pixels;
        internal bool opaque;

        public int width { get; }
        public int height { get; }

        internal Texture(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        internal void Write(int index, Color color)
        {
            if (opaque)
            {
                color.a = 1f;
            }
            pixels[index] = color;
        }

        internal void Fill(Color color)
        {
            color.a = opaque ? 1f : color.a;
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = color;
            }
        }
    }

    public class Texture2D : Texture
    {
        /// <summary>
        /// The mipChain flag is ignored, so the texture has a single level, where Unity builds a
        /// mip chain when it is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : base(width, height)
        {
            opaque = textureFormat == TextureFormat.RGB24;
            Fill(Color.clear);
        }

        public void SetPixels(Color[] colors)
        {
            for (int i = 0; i < pixels.Length; i++)
            {
                Write(i, colors[i]);
            }
        }

        public Color[] GetPixels()
        {
            return (Color[])pixels.Clone();
        }

        public void SetPixel(int x, int y, Color color)
        {
            Write(y * width + x, color);
        }

        public Color GetPixel(int x, int y)
        {
            return pixels[y * width + x];
        }

        /// <summary>Pixels are kept in one place here, so there is nothing to upload.</summary>
        public void Apply()
        {
        }

        /// <summary>Copies the source rectangle of RenderTexture.active to (destX, destY).</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture active = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
            {
                for (int x = 0; x < (int)source.width; x++)
                {
                    Write((destY + y) * width + destX + x, active.pixels[((int)source.y + y) * active.width + (int)source.x + x]);
                }
            }
        }

        public byte[] EncodeToJPG(int quality)
        {
            using (var bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb))
            {
                BitmapData data = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, bitmap.PixelFormat);
                var bytes = new byte[data.Stride * height];
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        // The bitmap's first row is the top one; the texture's is the bottom one.
                        Color c = pixels[(height - 1 - y) * width + x];
                        int at = y * data.Stride + x * 3;
                        bytes[at] = Byte(c.b);
                        bytes[at + 1] = Byte(c.g);
                        bytes[at + 2] = Byte(c.r);
                    }
                }
                Marshal.Copy(bytes, 0, data.Scan0, bytes.Length);
                bitmap.UnlockBits(data);

                ImageCodecInfo jpeg = ImageCodecInfo.GetImageEncoders().First(e => e.FormatID == ImageFormat.Jpeg.Guid);
                var parameters = new EncoderParameters(1);
                parameters.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)quality);
                using (var stream = new MemoryStream())
                {
                    bitmap.Save(stream, jpeg, parameters);
                    return stream.ToArray();
                }
            }
        }

        private static byte Byte(float channel)
        {
            return (byte)(Mathf.Clamp(channel, 0f, 1f) * 255f + 0.5f);
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth) : base(width, height)
        {
        }

        /// <summary>
        /// Each call makes a new texture and ignores the depth and format, where Unity hands out
        /// textures from a pool it reuses.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            return new RenderTexture(width, height, depthBuffer);
        }

        /// <summary>
        /// An empty body: Unity returns the texture to its temporary pool, while here it is simply
        /// left unreferenced.
        /// </summary>
        public static void ReleaseTemporary(RenderTexture temp)
        {
        }

        /// <summary>
        /// Does nothing here, where Unity frees the texture's hardware resources.
        /// </summary>
        public void Release()
        {
        }
    }

    public static class Graphics
    {
        /// <summary>Copies the pixels, taking the nearest one where the sizes differ.</summary>
        public static void Blit(Texture source, RenderTexture dest)
        {
            for (int y = 0; y < dest.height; y++)
            {
                for (int x = 0; x < dest.width; x++)
                {
                    dest.Write(y * dest.width + x, source.pixels[y * source.height / dest.height * source.width + x * source.width / dest.width]);
                }
            }
        }
    }

    public static class GL
    {
        /// <summary>Fills RenderTexture.active with the colour.</summary>
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
        {
            // Only the colour is cleared; clearDepth is ignored because these textures hold no
            // depth.
            if (clearColor)
            {
                RenderTexture.active.Fill(backgroundColor);
            }
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawSphere(Vector3 center, float radius)
        {
            Console.WriteLine($"Gizmos.DrawSphere {center} {radius} {color}");
        }

        public static void DrawWireSphere(Vector3 center, float radius)
        {
            Console.WriteLine($"Gizmos.DrawWireSphere {center} {radius} {color}");
        }

        public static void DrawLine(Vector3 from, Vector3 to)
        {
            Console.WriteLine($"Gizmos.DrawLine {from} {to} {color}");
        }
    }
}
