// Stand-in for the Unity engine (plain, headless): a texture that holds its pixels (rows from the bottom, as in Unity).
// LoadImage decodes and EncodeToJPG encodes through SkiaSharp.
using System;
using SkiaSharp;

namespace UnityEngine
{
    public sealed class Texture2D : Texture
    {
        Color[] m_Pixels;
        int m_Width;
        int m_Height;

        public Texture2D(int width, int height) => Allocate(width, height);

        /// <summary>
        /// The format and mipChain are ignored here; Unity creates the texture in that format, with
        /// a mip chain when mipChain is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) => Allocate(width, height);

        public override int width
        {
            get => m_Width;
            // Setting the size does nothing in this stub, where Unity throws; the size changes
            // only through construction or LoadImage.
            set { }
        }

        public override int height
        {
            get => m_Height;
            set { }
        }

        void Allocate(int width, int height)
        {
            m_Width = Math.Max(0, width);
            m_Height = Math.Max(0, height);
            m_Pixels = new Color[m_Width * m_Height];
        }

        internal void Fill(Color color)
        {
            for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = color;
        }

        #region Pixels

        public Color[] GetPixels() => (Color[])m_Pixels.Clone();

        public void SetPixels(Color[] colors)
        {
            if (colors.Length < m_Pixels.Length) throw new ArgumentException("Array size must be at least width*height");
            Array.Copy(colors, m_Pixels, m_Pixels.Length);
        }

        /// <summary>
        /// Does nothing here, as there is no graphics device; Unity uploads the changed pixels to
        /// the GPU.
        /// </summary>
        public void Apply() { }

        /// <summary>Reads from RenderTexture.active; nothing is rendered headless, so the pixels read are black.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var black = new Color(0f, 0f, 0f, 1f);
            for (int j = 0; j < (int)source.height; j++)
                for (int i = 0; i < (int)source.width; i++)
                {
                    int x = destX + i, y = destY + j;
                    if (x >= 0 && y >= 0 && x < m_Width && y < m_Height) m_Pixels[y * m_Width + x] = black;
                }
        }

        #endregion

        #region Encoding

        static byte ToByte(float f) => (byte)Math.Round(Mathf.Clamp01(f) * 255f);

        /// <summary>Decodes a PNG or JPG into this texture, taking the image's size.</summary>
        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length == 0) return false;
            using (var codec = SKCodec.Create(new SKMemoryStream(data)))
            {
                if (codec == null) return false;
                var info = new SKImageInfo(codec.Info.Width, codec.Info.Height, SKColorType.Rgba8888, SKAlphaType.Unpremul);
                using (var bitmap = SKBitmap.Decode(codec, info))
                {
                    if (bitmap == null) return false;
                    Allocate(bitmap.Width, bitmap.Height);
                    var bytes = bitmap.Bytes;
                    int rowBytes = bitmap.RowBytes;
                    for (int y = 0; y < m_Height; y++)
                    {
                        int src = (m_Height - 1 - y) * rowBytes;
                        for (int x = 0; x < m_Width; x++, src += 4)
                            m_Pixels[y * m_Width + x] = new Color(bytes[src] / 255f, bytes[src + 1] / 255f, bytes[src + 2] / 255f, bytes[src + 3] / 255f);
                    }
                }
            }
            return true;
        }

        public byte[] EncodeToJPG(int quality)
        {
            if (m_Width == 0 || m_Height == 0) return new byte[0];
            var info = new SKImageInfo(m_Width, m_Height, SKColorType.Rgba8888, SKAlphaType.Unpremul);
            var bytes = new byte[m_Width * m_Height * 4];
            for (int y = 0; y < m_Height; y++)
            {
                int dst = (m_Height - 1 - y) * m_Width * 4;
                for (int x = 0; x < m_Width; x++, dst += 4)
                {
                    var c = m_Pixels[y * m_Width + x];
                    bytes[dst] = ToByte(c.r);
                    bytes[dst + 1] = ToByte(c.g);
                    bytes[dst + 2] = ToByte(c.b);
                    bytes[dst + 3] = ToByte(c.a);
                }
            }
            using (var image = SKImage.FromPixelCopy(info, bytes))
            using (var data = image.Encode(SKEncodedImageFormat.Jpeg, quality))
                return data.ToArray();
        }

        #endregion
    }
}
