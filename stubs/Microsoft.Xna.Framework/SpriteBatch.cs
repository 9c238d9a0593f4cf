// Stand-in for the XNA Framework 3.1 sprite batch: draws textures onto the device's back buffer
// with System.Drawing, blended by their alpha over what is there.
using System;
using System.Drawing.Drawing2D;

namespace Microsoft.Xna.Framework.Graphics
{
    public class SpriteBatch : IDisposable
    {
        private readonly GraphicsDevice device;
        private System.Drawing.Graphics graphics;

        public SpriteBatch(GraphicsDevice graphicsDevice)
        {
            device = graphicsDevice;
        }

        public void Begin(SpriteBlendMode blendMode)
        {
            graphics = System.Drawing.Graphics.FromImage(device.BackBuffer.Bitmap);
            // Point sampling keeps stretched edges opaque, as a clamped texture would.
            graphics.InterpolationMode = InterpolationMode.NearestNeighbor;
            graphics.PixelOffsetMode = PixelOffsetMode.Half;
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color)
        {
            graphics.DrawImage(texture.Bitmap, new System.Drawing.Rectangle(destinationRectangle.X, destinationRectangle.Y, destinationRectangle.Width, destinationRectangle.Height));
        }

        public void Draw(Texture2D texture, Vector2 position, Color color)
        {
            graphics.DrawImage(texture.Bitmap, position.X, position.Y, texture.Bitmap.Width, texture.Bitmap.Height);
        }

        public void End()
        {
            graphics.Dispose();
            graphics = null;
        }

        public void Dispose()
        {
            if (graphics != null)
            {
                graphics.Dispose();
            }
        }
    }
}
