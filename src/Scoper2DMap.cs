/*
 * Turns a greyscale height image into four stacked terrain layers and draws them through a
 * Scoper2DRenderer's sprite batch. The constructor loads the image and builds one alpha mask per
 * height band from its blue channel. TextureBuilder combines each mask with a terrain image into a
 * layer texture. Sand is drawn first with no mask, then grass, rock and snow are alpha-blended
 * over it in that order, so a higher band covers the lower ones wherever its mask is opaque. The
 * renderer's GraphicsDevice must already exist when the constructor runs.
 */
using System.Drawing;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using System.Windows.Forms;


namespace LibBadTactics
{
    public class Scoper2DMap
    {
        /// <summary>
        /// Width and Height set the size of the rectangle the layers are stretched to in Render;
        /// they are independent of the height image's pixel size.
        /// </summary>
        int width = 0;

        public int Width
        {
            get { return width; }
            set { width = value; }
        }
        int height = 0;

        public int Height
        {
            get { return height; }
            set { height = value; }
        }

        private Scoper2DRenderer sdr;
        Texture2D[] groundTextures = new Texture2D[4];
        Texture2D detailTexture;


        /// <summary>
        /// The height image is disposed as soon as the layers are built; width and height are
        /// stored afterwards and are only read by Render.
        /// </summary>
        public Scoper2DMap(Scoper2DRenderer sdr, string FileName, int width, int height)
        {
            this.sdr = sdr;
            using (Bitmap bmp = (Bitmap)Bitmap.FromFile(FileName))
            {
                this.CreateTextures(bmp);
            }
            this.width = width;
            this.height = height;
        }

        private void CreateTextures(Bitmap bmp)
        {
            // The detail layer's mask is a flat grey of 100, so detail.bmp is drawn at about 39%
            // opacity (100/255) everywhere.
            Bitmap detailbmp = new Bitmap(512, 512);
            for (int x = 0; x < 512; x++)
            {
                for (int y = 0; y < 512; y++)
                {
                    detailbmp.SetPixel(x, y, System.Drawing.Color.FromArgb(100, 100, 100));
                }
            }
            // Terrain images are read from relative paths under Terrain, so they resolve against
            // the working directory.
            detailTexture = TextureBuilder.FromFileWithAlpha(this.sdr.GraphicsDevice, "Terrain/detail.bmp", detailbmp);
            detailbmp.Dispose();

           //sand  
            groundTextures[0] = Microsoft.Xna.Framework.Graphics.Texture2D.FromFile(this.sdr.GraphicsDevice, "Terrain/sand.bmp");

            //gras
            Bitmap grass = this.BuildAlphaMap(bmp, 0, 84);
            // Band masks 0–84, 85–170 and 171–255 come from the blue channel, while sand, loaded
            // without a mask, stays opaque as the base. Each mask bitmap is disposed right after
            // its texture is built.
            groundTextures[1] = this.CreateAlphaTexture("Terrain/grass.bmp", grass);
            grass.Dispose();

            Bitmap rock = this.BuildAlphaMap(bmp, 85, 170);
            groundTextures[2] = this.CreateAlphaTexture("Terrain/rock.bmp", rock);
            rock.Dispose();

            Bitmap snow = this.BuildAlphaMap(bmp, 171, 255);
            groundTextures[3] = this.CreateAlphaTexture("Terrain/snow.bmp", snow);
            snow.Dispose();
        }

        private Texture2D CreateAlphaTexture(string fileName, Bitmap alpha)
        {
            return TextureBuilder.FromFileWithAlpha(this.sdr.GraphicsDevice, fileName, alpha);
        }

        /// <summary>
        /// Maps each pixel's blue value B to a grey mask: 0 below min, 255 above max, and a linear
        /// ramp in between. For rock (85, 170) and B = 128, f = 43 / 85 ≈ 0.506, giving 129; B =
        /// 200 gives 255, so above its band a layer stays fully opaque and hides earlier layers.
        /// </summary>
        private Bitmap BuildAlphaMap(Bitmap bmp, int min, int max)
        {
            Bitmap alpha = new Bitmap(bmp.Width, bmp.Height);
            for (int x = 0; x < bmp.Width; x++)
            {
                for (int y = 0; y < bmp.Height; y++)
                {
                    byte col = 0;
                    if (bmp.GetPixel(x, y).B >= min)
                    {
                        if (bmp.GetPixel(x, y).B <= max)
                        {
                            float f = ((float)(bmp.GetPixel(x, y).B - min)) / (max - min);
                            // The cast truncates, so B = max yields 255 and B = min yields 0.
                            col = (byte)(f * 255);
                        }
                        else
                        {
                            col = 255;
                        }
                    }

                    // All three channels get the same value; TextureBuilder reads only the red one
                    // as alpha.
                    alpha.SetPixel(x, y, System.Drawing.Color.FromArgb(col, col, col));
                }
            }
            return alpha;
        }

        /// <summary>
        /// Draws the layers scrolled by (x, y): the stretched rectangle starts at (-x, -y), so
        /// larger values move the map left and up.
        /// </summary>
        public void Render(int x, int y)
        {
            this.sdr.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend); 

            for (int i = 0; i < 4; i++)
            {
                this.sdr.SpriteBatch.Draw(this.groundTextures[i], new Microsoft.Xna.Framework.Rectangle(-x, -y, this.width, this.height), Microsoft.Xna.Framework.Graphics.Color.White);
            }

            for (int i = 0; i < 8; i++)
            {
                for (int j = 0; j < 8; j++)
                {
                    // The detail texture is tiled on an 8 by 8 grid of 512-pixel cells shifted by
                    // x % 512 and y % 512, so the pattern scrolls with the map while repeating.
                    // For example, x = 600 puts the first column at -88.
                    this.sdr.SpriteBatch.Draw(this.detailTexture, new Vector2(i * 512 - x % 512, j * 512 - y % 512), Microsoft.Xna.Framework.Graphics.Color.White);
                }
            }

            this.sdr.SpriteBatch.End();
        }

        /// <summary>
        /// Draws the four layers stretched over the whole back buffer, with no scroll offset and no
        /// detail tiles.
        /// </summary>
        public void RenderAll()
        {
            this.sdr.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            for (int i = 0; i < 4; i++)
            {
                this.sdr.SpriteBatch.Draw(this.groundTextures[i], 
                    new Microsoft.Xna.Framework.Rectangle(0, 0, 
                    this.sdr.GraphicsDevice.PresentationParameters.BackBufferWidth, 
                    this.sdr.GraphicsDevice.PresentationParameters.BackBufferHeight),
                    Microsoft.Xna.Framework.Graphics.Color.White);
            }
            this.sdr.SpriteBatch.End();
        }
    }
}
