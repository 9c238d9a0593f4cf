// Stand-in for the XNA Framework 3.1 graphics device: the back buffer is a 32-bit ARGB
// System.Drawing bitmap, and Present paints it on the control that owns the window handle.
using System;
using System.Windows.Forms;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum DeviceType { Hardware }
    public enum SurfaceFormat { Color }
    public enum DepthFormat { Depth24 }
    public enum PresentOptions { Video }
    public enum TextureUsage { Linear }
    public enum SpriteBlendMode { AlphaBlend }

    /// <summary>
    /// Sprites are drawn untinted, so White, the only colour the library passes, is all there is.
    /// </summary>
    public struct Color
    {
        public static readonly Color White = new Color();
    }

    public sealed class GraphicsAdapter
    {
        public static readonly GraphicsAdapter DefaultAdapter = new GraphicsAdapter();
    }

    public class PresentationParameters
    {
        public int BackBufferWidth { get; set; }
        public int BackBufferHeight { get; set; }
        public SurfaceFormat BackBufferFormat { get; set; }
        public bool EnableAutoDepthStencil { get; set; }
        public DepthFormat AutoDepthStencilFormat { get; set; }
        public PresentOptions PresentOptions { get; set; }
    }

    public class GraphicsDevice : IDisposable
    {
        private readonly IntPtr handle;
        internal readonly Texture2D BackBuffer;

        public GraphicsDevice(GraphicsAdapter adapter, DeviceType deviceType, IntPtr renderWindowHandle, PresentationParameters presentationParameters)
        {
            handle = renderWindowHandle;
            PresentationParameters = presentationParameters;
            BackBuffer = new Texture2D(this, presentationParameters.BackBufferWidth, presentationParameters.BackBufferHeight, 1, TextureUsage.Linear, presentationParameters.BackBufferFormat);
        }

        public PresentationParameters PresentationParameters { get; private set; }

        // A System.Drawing device is never lost, so these are never raised.
        public event EventHandler DeviceLost { add { } remove { } }
        public event EventHandler DeviceReset { add { } remove { } }

        public void Present()
        {
            Control control = Control.FromHandle(handle);
            using (System.Drawing.Graphics g = control.CreateGraphics())
            {
                g.DrawImage(BackBuffer.Bitmap, control.ClientRectangle);
            }
        }

        public void ResolveBackBuffer(ResolveTexture2D resolveTarget)
        {
            int[] pixels = new int[BackBuffer.Bitmap.Width * BackBuffer.Bitmap.Height];
            BackBuffer.GetData(pixels);
            resolveTarget.SetData(pixels);
        }

        public void Dispose()
        {
            BackBuffer.Bitmap.Dispose();
        }
    }
}
