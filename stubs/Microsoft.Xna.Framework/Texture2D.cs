// Stand-in for the XNA Framework 3.1 textures: each holds a 32-bit ARGB System.Drawing bitmap,
// whose pixels lie in memory as the bytes B, G, R, A, row after row.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework.Graphics
{
    public class Texture2D
    {
        internal readonly Bitmap Bitmap;

        /// <summary>
        /// This stub ignores numberLevels, usage and format and always makes one 32-bit ARGB
        /// bitmap, whereas XNA builds the mip levels and surface format it is asked for.
        /// </summary>
        public Texture2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, TextureUsage usage, SurfaceFormat format)
            : this(new Bitmap(width, height, PixelFormat.Format32bppArgb))
        {
        }

        private Texture2D(Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public static Texture2D FromFile(GraphicsDevice graphicsDevice, string filename)
        {
            using (Image image = Image.FromFile(filename))
            {
                return new Texture2D(new Bitmap(image));
            }
        }

        public void SetData<T>(T[] data) where T : struct
        {
            Copy(data, true);
        }

        public void GetData<T>(T[] data) where T : struct
        {
            Copy(data, false);
        }

        private void Copy<T>(T[] data, bool toBitmap) where T : struct
        {
            int length = Math.Min(Bitmap.Width * Bitmap.Height * 4, data.Length * Marshal.SizeOf(typeof(T)));
            byte[] bytes = new byte[length];
            BitmapData bits = Bitmap.LockBits(new System.Drawing.Rectangle(0, 0, Bitmap.Width, Bitmap.Height),
                toBitmap ? ImageLockMode.WriteOnly : ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            GCHandle pinned = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                if (toBitmap)
                {
                    Marshal.Copy(pinned.AddrOfPinnedObject(), bytes, 0, length);
                    Marshal.Copy(bytes, 0, bits.Scan0, length);
                }
                else
                {
                    Marshal.Copy(bits.Scan0, bytes, 0, length);
                    Marshal.Copy(bytes, 0, pinned.AddrOfPinnedObject(), length);
                }
            }
            finally
            {
                pinned.Free();
                Bitmap.UnlockBits(bits);
            }
        }
    }

    public class ResolveTexture2D : Texture2D
    {
        public ResolveTexture2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format)
            : base(graphicsDevice, width, height, numberLevels, TextureUsage.Linear, format)
        {
        }
    }
}
