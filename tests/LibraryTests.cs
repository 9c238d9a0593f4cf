/*
 * Each test builds a Scoper2DRenderer and checks one of four things: the device sizes, disposal,
 * TextureBuilder output or Scoper2DMap drawing. When Draw has to fire, the test runs the Windows
 * Forms message loop through Pump. Drawn pixels are read by resolving the back buffer into a
 * ResolveTexture2D and are compared, within two units per channel, with colours built from the
 * corner pixels of the Terrain bitmaps. Those bitmaps must be in the working directory.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using LibBadTactics;
using Microsoft.Xna.Framework.Graphics;
using Xunit;
using Color = System.Drawing.Color;

// A real Scoper2DRenderer on the X display (Xvfb); the back buffer is read with ResolveBackBuffer.
public class LibraryTests
{
    /// <summary>
    /// Polls every 5 ms and handles pending messages in between, so events such as the renderer's
    /// Draw can run on this thread. On timeout it returns without failing, and the caller's assert
    /// reports it.
    /// </summary>
    static void Pump(Func<bool> done, int milliseconds)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (!done() && watch.ElapsedMilliseconds < milliseconds)
        {
            Application.DoEvents();
            Thread.Sleep(5);
        }
    }

    static Color Terrain(string name)
    {
        using (Bitmap bitmap = new Bitmap("Terrain/" + name + ".bmp"))
        {
            return bitmap.GetPixel(0, 0);
        }
    }

    /// <summary>
    /// Blends each channel linearly, with C# integer division truncating toward zero. For example,
    /// top 200 over 100 at alpha 100 gives 100 + 100 * 100 / 255 = 139. The result always has alpha
    /// 255.
    /// </summary>
    static Color Over(Color top, int alpha, Color under)
    {
        Func<int, int, int> mix = (t, u) => u + (t - u) * alpha / 255;
        return Color.FromArgb(mix(top.R, under.R), mix(top.G, under.G), mix(top.B, under.B));
    }

    /// <summary>
    /// The two-unit margin absorbs rounding differences between this blend and the one the renderer
    /// performs.
    /// </summary>
    static void AssertPixel(Color expected, ColorData actual)
    {
        Assert.InRange(actual.A, expected.A - 2, expected.A + 2);
        Assert.InRange(actual.R, expected.R - 2, expected.R + 2);
        Assert.InRange(actual.G, expected.G - 2, expected.G + 2);
        Assert.InRange(actual.B, expected.B - 2, expected.B + 2);
    }

    // Bands of blue 0, 128 and 255 from left to right; the map is 300 x 300 on a 400 x 400 back buffer.
    static Scoper2DMap Map(Scoper2DRenderer renderer)
    {
        // The size is set first and only takes effect once CustomBackBufferSize turns on and
        // rebuilds the device at 400 x 400. The map must be built after that, so its textures
        // belong to the new device.
        renderer.BackBufferSize = new Size(400, 400);
        renderer.CustomBackBufferSize = true;
        string file = Path.GetTempFileName();
        using (Bitmap height = new Bitmap(90, 30))
        {
            for (int x = 0; x < 90; x++)
            {
                for (int y = 0; y < 30; y++)
                {
                    // x / 30 picks the band: x 0 to 29 gives blue 0, x 30 to 59 gives 128, and x
                    // 60 to 89 gives 255. Red and green stay 0.
                    height.SetPixel(x, y, Color.FromArgb(0, 0, new[] { 0, 128, 255 }[x / 30]));
                }
            }
            height.Save(file);
        }
        return new Scoper2DMap(renderer, file, 300, 300);
    }

    static Func<int, int, ColorData> BackBuffer(GraphicsDevice device)
    {
        int width = device.PresentationParameters.BackBufferWidth;
        int height = device.PresentationParameters.BackBufferHeight;
        // The back buffer is captured once, at the device's current size, so later draws do not
        // change what the returned lookup reads.
        ResolveTexture2D target = new ResolveTexture2D(device, width, height, 1, SurfaceFormat.Color);
        device.ResolveBackBuffer(target);
        ColorData[] pixels = new ColorData[width * height];
        target.GetData(pixels);
        // Pixels are stored row-major: on the 400-wide buffer, (20, 100) is element 100 * 400 + 20
        // = 40020.
        return (x, y) => pixels[y * width + x];
    }

    [Fact]
    public void RendererHasScreenSizedBackBufferAndRaisesDrawWithTickCount()
    {
        using (Scoper2DRenderer renderer = new Scoper2DRenderer())
        {
            Assert.Equal(Screen.PrimaryScreen.Bounds.Width, renderer.GraphicsDevice.PresentationParameters.BackBufferWidth);
            Assert.Equal(Screen.PrimaryScreen.Bounds.Height, renderer.GraphicsDevice.PresentationParameters.BackBufferHeight);
            Assert.NotNull(renderer.SpriteBatch);
            int before = Environment.TickCount;
            int? tick = null;
            renderer.Draw += t => tick = t;
            Pump(() => tick != null, 5000);
            // The tick Draw passes must lie between TickCount taken before pumping and TickCount
            // taken after.
            Assert.InRange(tick.Value, before, Environment.TickCount);
        }
    }

    [Fact]
    public void BackBufferSizeRebuildsDeviceOnlyWhenCustomAndNotZero()
    {
        using (Scoper2DRenderer renderer = new Scoper2DRenderer())
        {
            GraphicsDevice device = renderer.GraphicsDevice;
            SpriteBatch batch = renderer.SpriteBatch;
            renderer.BackBufferSize = new Size(200, 100);
            // While CustomBackBufferSize is false, a new size is only stored and the device is
            // kept.
            Assert.Same(device, renderer.GraphicsDevice);

            renderer.CustomBackBufferSize = true;
            // Switching custom sizing on rebuilds both the device and the sprite batch, using the
            // 200 x 100 stored earlier.
            Assert.NotSame(device, renderer.GraphicsDevice);
            Assert.NotSame(batch, renderer.SpriteBatch);
            Assert.Equal(200, renderer.GraphicsDevice.PresentationParameters.BackBufferWidth);
            Assert.Equal(100, renderer.GraphicsDevice.PresentationParameters.BackBufferHeight);

            device = renderer.GraphicsDevice;
            renderer.BackBufferSize = new Size(0, 100);
            // A zero dimension leaves the current device in place even with custom sizing on.
            Assert.Same(device, renderer.GraphicsDevice);
        }
    }

    [Fact]
    public void DisposingThroughIDisposableOrControlStopsDraw()
    {
        // Each disposal path gets its own renderer: one call goes through the IDisposable
        // interface, the other through the class's own Dispose.
        foreach (Action<Scoper2DRenderer> dispose in new Action<Scoper2DRenderer>[] { r => ((IDisposable)r).Dispose(), r => r.Dispose() })
        {
            Scoper2DRenderer renderer = new Scoper2DRenderer();
            int draws = 0;
            renderer.Draw += t => draws++;
            Pump(() => draws > 0, 5000);
            Assert.NotEqual(0, draws);

            dispose(renderer);
            int drawsAtDispose = draws;
            // Pumps the full 300 ms, so any Draw raised after disposal would raise the count.
            Pump(() => false, 300);
            Assert.Equal(drawsAtDispose, draws);
        }
    }

    [Fact]
    public void TextureBuilderTakesColourAndRedAsAlphaAtColourImageSize()
    {
        using (Scoper2DRenderer renderer = new Scoper2DRenderer())
        using (Bitmap grass = new Bitmap("Terrain/grass.bmp"))
        using (Bitmap alpha = new Bitmap(3, 5))
        {
            for (int x = 0; x < 3; x++)
            {
                for (int y = 0; y < 5; y++)
                {
                    // Each pixel is red 40, green 200, blue 0. The test expects alpha 40, so only
                    // red becomes alpha, and the 3 x 5 size does not change the texture's size.
                    alpha.SetPixel(x, y, Color.FromArgb(40, 200, 0));
                }
            }
            Color colour = grass.GetPixel(0, 0);
            Texture2D fromFile = TextureBuilder.FromFileWithAlpha(renderer.GraphicsDevice, "Terrain/grass.bmp", "Terrain/detail.bmp");
            Texture2D fromBitmap = TextureBuilder.FromFileWithAlpha(renderer.GraphicsDevice, "Terrain/grass.bmp", alpha);

            // One element more than the colour image: it stays empty when the texture has its size.
            ColorData[] pixels = new ColorData[grass.Width * grass.Height + 1];
            // Middle row and column: for a 64 x 64 image, 2048 + 32 = 2080, which is row 32,
            // column 32.
            int centre = grass.Width * grass.Height / 2 + grass.Width / 2;
            fromFile.GetData(pixels);
            // The centre is compared with corner colours, so this check relies on grass.bmp and
            // detail.bmp each being one colour.
            AssertPixel(Color.FromArgb(Terrain("detail").R, colour), pixels[centre]);
            Assert.NotEqual(0, pixels[pixels.Length - 2].A);
            // Nonzero alpha in the last real pixel and zero alpha in the extra element show the
            // texture holds exactly width * height pixels.
            Assert.Equal(0, pixels[pixels.Length - 1].A);
            fromBitmap.GetData(pixels);
            AssertPixel(Color.FromArgb(40, colour), pixels[centre]);

            Assert.Throws<FileNotFoundException>(() => TextureBuilder.FromFileWithAlpha(renderer.GraphicsDevice, "Terrain/missing.bmp", "Terrain/detail.bmp"));
        }
    }

    [Fact]
    public void RenderDrawsScrolledLayersUnderDetail()
    {
        using (Scoper2DRenderer renderer = new Scoper2DRenderer())
        {
            Scoper2DMap map = Map(renderer);
            // Scrolled by 50, screen x 20 shows map x 70 (sand band, below 100), x 100 shows map x
            // 150 (rock over grass), and x 200 shows map x 250 (snow). Detail lies over all of
            // them at alpha 100.
            map.Render(50, 20);
            Func<int, int, ColorData> pixel = BackBuffer(renderer.GraphicsDevice);

            Color detail = Terrain("detail");
            AssertPixel(Over(detail, 100, Terrain("sand")), pixel(20, 100));
            AssertPixel(Over(detail, 100, Over(Terrain("rock"), 129, Terrain("grass"))), pixel(100, 100));
            AssertPixel(Over(detail, 100, Terrain("snow")), pixel(200, 100));
            // Past the map's 300 x 300, moved by the scroll, only the detail is drawn.
            AssertPixel(Color.FromArgb(100, detail), pixel(260, 100));
            // 290 + 20 = 310, which is past the map's bottom edge, as 260 + 50 is past its right
            // edge.
            AssertPixel(Color.FromArgb(100, detail), pixel(100, 290));
        }
    }

    [Fact]
    public void RenderAllStretchesLayersOverBackBufferWithoutDetail()
    {
        using (Scoper2DRenderer renderer = new Scoper2DRenderer())
        {
            Map(renderer).RenderAll();
            Func<int, int, ColorData> pixel = BackBuffer(renderer.GraphicsDevice);

            // Stretched to 400 x 400 with no detail, the corners show the outer bands unblended,
            // and (200, 200) falls in the middle band.
            AssertPixel(Terrain("sand"), pixel(0, 0));
            AssertPixel(Over(Terrain("rock"), 129, Terrain("grass")), pixel(200, 200));
            AssertPixel(Terrain("snow"), pixel(399, 399));
        }
    }
}
