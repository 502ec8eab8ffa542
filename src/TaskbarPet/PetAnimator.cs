using System;
using System.Drawing;
using System.IO;

namespace TaskbarPet
{
    /// <summary>
    /// Plays a pet's sprite sheet, Assets\{mascota}.png beside the exe: one row a clip, in the order
    /// of Clips, and one column a frame. The sheet's magenta background is made transparent.
    /// </summary>
    public class PetAnimator : IDisposable
    {
        public enum Clips
        {
            Idle,
            Walking,
            Jump,
            Run,
        }

        private readonly Bitmap _sheet;
        private readonly int _columns;
        private readonly int _rows;
        private Clips _clip = Clips.Idle;
        private int _frame = 0;

        public PetAnimator(string mascota, int columns, int rows)
        {
            _columns = columns;
            _rows = rows;
            string ruta = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets", mascota + ".png");
            using (Bitmap original = new Bitmap(ruta))
            {
                _sheet = ImageProcessor.MakeMagentaTransparent(original, 10);
            }
        }

        public void SetClip(Clips clip)
        {
            // Setting the clip that is playing keeps its frame.
            if (clip == _clip) return;
            _clip = clip;
            _frame = 0;
        }

        public void AdvanceFrame()
        {
            _frame = (_frame + 1) % _columns;
        }

        public void DrawFrame(Graphics g, Rectangle dest, bool flip)
        {
            int cellWidth = _sheet.Width / _columns;
            int cellHeight = _sheet.Height / _rows;
            Rectangle source = new Rectangle(_frame * cellWidth, (int)_clip * cellHeight, cellWidth, cellHeight);
            // The three points are the destination's upper-left, upper-right and lower-left corners;
            // swapping left and right mirrors the frame.
            Point[] corners = flip
                ? new[] { new Point(dest.Right, dest.Top), new Point(dest.Left, dest.Top), new Point(dest.Right, dest.Bottom) }
                : new[] { new Point(dest.Left, dest.Top), new Point(dest.Right, dest.Top), new Point(dest.Left, dest.Bottom) };
            g.DrawImage(_sheet, corners, source, GraphicsUnit.Pixel);
        }

        public void Dispose()
        {
            _sheet.Dispose();
        }
    }
}
