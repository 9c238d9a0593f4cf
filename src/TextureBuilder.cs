/*
 * Builds XNA textures whose colour comes from an image file and whose alpha comes from a second
 * image, used by Scoper2DMap for its terrain layers. Both overloads resize the alpha image to the
 * colour image's size, copy pixels one by one into a ColorData array and upload it to a new
 * single-level texture. They differ only in whether the alpha image is read from a file or passed
 * in as a Bitmap.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using System.Drawing;

namespace LibBadTactics
{
    /// <summary>
    /// Field order B, G, R, A matches the byte layout of SurfaceFormat.Color, a 32-bit ARGB value
    /// stored little-endian, so an array of these can be passed straight to SetData.
    /// </summary>
    public struct ColorData
    {
        public byte B;
        public byte G;
        public byte R;
        public byte A;
    }

    public static class TextureBuilder
    {
        public static Texture2D FromFileWithAlpha(GraphicsDevice gd, string FileName, string AlphaName )
        {
            try
            {
                using (Bitmap bmp = (Bitmap)Bitmap.FromFile(FileName))
                using (Bitmap _alpha = (Bitmap)Bitmap.FromFile(AlphaName))
                using (Bitmap alpha = new Bitmap(_alpha, new Size(bmp.Width, bmp.Height)))
                {
                    // The alpha image has been scaled to the colour image's size, so both can be
                    // indexed with the same x and y.
                    Texture2D tx = new Texture2D
                    (
                        gd,
                        bmp.Width,
                        bmp.Height,
                        1,
                        Microsoft.Xna.Framework.Graphics.TextureUsage.Linear,
                        Microsoft.Xna.Framework.Graphics.SurfaceFormat.Color
                    );
                    ColorData[] cd = new ColorData[bmp.Width * bmp.Height];
                    for (int y = 0; y < bmp.Height; y++)
                    {
                        for (int x = 0; x < bmp.Width; x++)
                        {
                            // Only the red channel of the alpha image is used. The array is
                            // row-major, so with width 256 the pixel (3, 2) lands at index 2 × 256
                            // + 3 = 515.
                            cd[y * bmp.Width + x].A = alpha.GetPixel(x, y).R;
                            cd[y * bmp.Width + x].R = bmp.GetPixel(x, y).R;
                            cd[y * bmp.Width + x].G = bmp.GetPixel(x, y).G;
                            cd[y * bmp.Width + x].B = bmp.GetPixel(x, y).B;
                        }
                    }
                    tx.SetData<ColorData>(cd);
                    return tx;
                }
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The caller keeps ownership of alph; only the resized copy made from it is disposed here,
        /// which is why Scoper2DMap disposes its own mask after the call.
        /// </summary>
        public static Texture2D FromFileWithAlpha(GraphicsDevice gd, string FileName, Bitmap alph)
        {
            try
            {
                using (Bitmap bmp = (Bitmap)Bitmap.FromFile(FileName))
                using (Bitmap alpha = new Bitmap(alph, new Size(bmp.Width, bmp.Height)))
                {
                    Texture2D tx = new Texture2D
                    (
                        gd,
                        bmp.Width,
                        bmp.Height,
                        1,
                        Microsoft.Xna.Framework.Graphics.TextureUsage.Linear,
                        Microsoft.Xna.Framework.Graphics.SurfaceFormat.Color
                    );
                    ColorData[] cd = new ColorData[bmp.Width * bmp.Height];
                    for (int y = 0; y < bmp.Height; y++)
                    {
                        for (int x = 0; x < bmp.Width; x++)
                        {
                            // As in the file-based overload, alpha comes from the mask's red
                            // channel and colour from the image file.
                            cd[y * bmp.Width + x].A = alpha.GetPixel(x, y).R;
                            cd[y * bmp.Width + x].R = bmp.GetPixel(x, y).R;
                            cd[y * bmp.Width + x].G = bmp.GetPixel(x, y).G;
                            cd[y * bmp.Width + x].B = bmp.GetPixel(x, y).B;
                        }
                    }
                    tx.SetData<ColorData>(cd);
                    return tx;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
