/*
 * Hosts an XNA GraphicsDevice on a Windows Forms control's window and drives a draw loop from a
 * forms Timer. Outside the designer, the constructor creates the device with a back buffer the
 * size of the primary screen, a SpriteBatch on it, and a 10 ms timer. Each tick raises Draw with
 * the system tick count and then presents the frame. Setting BackBufferSize or
 * CustomBackBufferSize rebuilds the device and sprite batch through UpdateGraphics. Consumers such
 * as Scoper2DMap read GraphicsDevice and SpriteBatch from here and draw inside Draw handlers.
 */
using System;
using System.Windows.Forms;
using Microsoft.Xna.Framework.Graphics;

namespace LibBadTactics
{
    public class Scoper2DRenderer : System.Windows.Forms.UserControl, IDisposable
    {
        /// <summary>
        /// Recreated together with graphicsDevice whenever the device is rebuilt, so a reference
        /// kept from before a rebuild points to a disposed batch.
        /// </summary>
        SpriteBatch spriteBatch;
        private bool customBackBufferSize;
        private System.Drawing.Size backBufferSize;
        private GraphicsDevice graphicsDevice;
        private Timer timer;
        /// <summary>
        /// Draw handlers receive Environment.TickCount, the milliseconds since system start as an
        /// int, which wraps around after about 24.9 days.
        /// </summary>
        public delegate void OnDraw(Int32 TickCount);

        /// <summary>
        /// The timer is only created outside the designer, together with the sprite batch and
        /// device, so a non-null timer means all three exist and are disposed here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing && (timer != null))
            {
                timer.Dispose();
                spriteBatch.Dispose();
                graphicsDevice.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Vom Komponenten-Designer generierter Code

        /// <summary> 
        /// Erforderliche Methode für die Designerunterstützung. 
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;


        }

        /// <summary>
        /// Returns the current batch, which is null in the designer and replaced whenever
        /// UpdateGraphics rebuilds the device.
        /// </summary>
        public SpriteBatch SpriteBatch
        {
            get
            {
                return this.spriteBatch;
            }
        }

        /// <summary>
        /// Setting it calls UpdateGraphics immediately. True, together with a non-zero
        /// BackBufferSize, switches the device to that size, while false leaves the current device
        /// as is.
        /// </summary>
        public bool CustomBackBufferSize
        {
            get
            {
                return customBackBufferSize;
            }
            set
            {
                customBackBufferSize = value;
                UpdateGraphics();
            }
        }

        /// <summary>
        /// Rebuilds the device only when not in design mode, both back buffer dimensions are
        /// non-zero and customBackBufferSize is true; otherwise it returns and the current device
        /// stays. For example, setting BackBufferSize to 800×600 while the flag is false changes
        /// nothing until CustomBackBufferSize is set to true, at which point an 800×600 device is
        /// created.
        /// </summary>
        private void UpdateGraphics()
        {
            if (!DesignMode)
            {

                if (backBufferSize.Width == 0 || backBufferSize.Height == 0)
                {
                    return;
                }
                if (!customBackBufferSize) return;
                PresentationParameters pp = new PresentationParameters();
                int w;
                int h;
                if (!customBackBufferSize)
                {
                    w = Screen.PrimaryScreen.Bounds.Width;
                    h = Screen.PrimaryScreen.Bounds.Height;
                }
                else
                {
                    w = backBufferSize.Width;
                    h = backBufferSize.Height;
                }
                pp.BackBufferWidth = w;
                pp.BackBufferHeight = h;
                // The same format settings as the constructor, so a rebuilt device differs only in
                // back buffer size.
                pp.BackBufferFormat = Microsoft.Xna.Framework.Graphics.SurfaceFormat.Color;
                pp.EnableAutoDepthStencil = true;
                pp.AutoDepthStencilFormat = Microsoft.Xna.Framework.Graphics.DepthFormat.Depth24;
                pp.PresentOptions = Microsoft.Xna.Framework.Graphics.PresentOptions.Video;
                // The old batch and device are disposed before the new device is made on the same
                // window handle. Textures created on the old device, such as a Scoper2DMap's
                // layers, are not recreated here.
                if (spriteBatch != null)
                {
                    spriteBatch.Dispose();
                }
                if (graphicsDevice != null)
                {
                    graphicsDevice.Dispose();
                }
                graphicsDevice = new Microsoft.Xna.Framework.Graphics.GraphicsDevice
                (
                    GraphicsAdapter.DefaultAdapter,
                    Microsoft.Xna.Framework.Graphics.DeviceType.Hardware,
                    Handle,
                    pp
                );
                graphicsDevice.DeviceLost += new EventHandler(graphicsDevice_DeviceLost);
                graphicsDevice.DeviceReset += new EventHandler(graphicsDevice_DeviceReset);
                spriteBatch = new SpriteBatch(graphicsDevice);
            }
        }

        /// <summary>
        /// Setting it calls UpdateGraphics at once, so the size only takes effect if
        /// CustomBackBufferSize is already true; otherwise it is applied when that flag is set.
        /// </summary>
        public System.Drawing.Size BackBufferSize
        {
            get
            {
                return backBufferSize;
            }
            set
            {
                backBufferSize = value;
                UpdateGraphics();
            }
        }

        /// <summary>
        /// Null in the designer, and replaced by a new instance on each rebuild.
        /// </summary>
        public GraphicsDevice GraphicsDevice
        {
            get
            {
                return graphicsDevice;
            }
        }

        #endregion

        private System.ComponentModel.IContainer components = null;

        public Scoper2DRenderer()
        {
            // Dieser Aufruf ist für den Windows Form-Designer erforderlich.
            InitializeComponent();

            // DesignMode is not yet set while the constructor runs, so the designer is recognised
            // by the license manager's usage mode.
            if (System.ComponentModel.LicenseManager.UsageMode != System.ComponentModel.LicenseUsageMode.Designtime)
            {
                // customBackBufferSize still holds its default of false during construction, so
                // the back buffer always starts at the primary screen's size.
                PresentationParameters pp = new PresentationParameters();
                int w;
                int h;
                if (!customBackBufferSize) 
                {
                    w = Screen.PrimaryScreen.Bounds.Width; 
                    h = Screen.PrimaryScreen.Bounds.Height; 
                }
                else 
                {
                    w = backBufferSize.Width; 
                    h = backBufferSize.Height; 
                }
                
                pp.BackBufferWidth = w;
                pp.BackBufferHeight = h;
                pp.BackBufferFormat = Microsoft.Xna.Framework.Graphics.SurfaceFormat.Color;
                pp.EnableAutoDepthStencil = true;
                pp.AutoDepthStencilFormat = Microsoft.Xna.Framework.Graphics.DepthFormat.Depth24;
                pp.PresentOptions = Microsoft.Xna.Framework.Graphics.PresentOptions.Video;
                // Reading Handle creates the control's window if it does not exist yet, so the
                // device has a window to present to.
                graphicsDevice = new Microsoft.Xna.Framework.Graphics.GraphicsDevice
                (
                    GraphicsAdapter.DefaultAdapter,
                    Microsoft.Xna.Framework.Graphics.DeviceType.Hardware,
                    Handle,
                    pp
                );
                graphicsDevice.DeviceLost += new EventHandler(graphicsDevice_DeviceLost);
                graphicsDevice.DeviceReset += new EventHandler(graphicsDevice_DeviceReset);
                spriteBatch = new SpriteBatch(graphicsDevice);

                // A Windows Forms timer ticks on the UI thread through the message loop, so Draw
                // handlers run on that thread and can work with the control directly.
                timer = new Timer();
                timer.Tick += new EventHandler(timer_Tick);

                timer.Interval = 10;
                timer.Enabled = true;
            }
        }

        public event OnDraw Draw;

        /// <summary>
        /// Nothing is drawn or presented when no handler is attached. Any exception from Present is
        /// discarded, so a failed present only skips that frame and the timer keeps running.
        /// </summary>
        void timer_Tick(object sender, EventArgs e)
        {
            if (Draw != null)
            {
                Draw(System.Environment.TickCount);
                try
                {
                    graphicsDevice.Present();
                }
                catch { }
            }
        }

        /// <summary>
        /// Both device reset and device loss are subscribed, but neither handler does anything; the
        /// device is not rebuilt here.
        /// </summary>
        void graphicsDevice_DeviceReset(object sender, EventArgs e)
        {
        }

        void graphicsDevice_DeviceLost(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Only calls through IDisposable reach this; it disposes the control as Control.Dispose()
        /// does, and the timer and device with it.
        /// </summary>
        void IDisposable.Dispose()
        {
            this.Dispose();
        }

    }
}
