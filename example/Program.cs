using System;
using System.Windows.Forms;
using LibBadTactics;

/// <summary>
/// Shows a 2048 x 2048 Scoper2DMap made from the height bitmap named by the first argument: the
/// arrow keys scroll it by 32 pixels, Space switches between Render and RenderAll.
/// </summary>
class MapForm : Form
{
    int x;
    int y;
    bool all;

    MapForm(string heightFile)
    {
        Scoper2DRenderer renderer = new Scoper2DRenderer();
        renderer.Dock = DockStyle.Fill;
        Controls.Add(renderer);
        // Rebuilds the device before the map makes its textures on it.
        renderer.BackBufferSize = renderer.ClientSize;
        renderer.CustomBackBufferSize = true;
        Scoper2DMap map = new Scoper2DMap(renderer, heightFile, 2048, 2048);
        renderer.Draw += tick =>
        {
            if (all) map.RenderAll();
            else map.Render(x, y);
        };
        FormClosed += (sender, e) => ((IDisposable)renderer).Dispose();
    }

    protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
    {
        switch (keyData)
        {
            case Keys.Left: x -= 32; break;
            case Keys.Right: x += 32; break;
            case Keys.Up: y -= 32; break;
            case Keys.Down: y += 32; break;
            case Keys.Space: all = !all; break;
            default: return base.ProcessCmdKey(ref msg, keyData);
        }
        return true;
    }

    [STAThread]
    static void Main(string[] args)
    {
        Application.Run(new MapForm(args[0]));
    }
}
