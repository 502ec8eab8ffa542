/*
 * Tests PetAnimator on a generated 16x16 sheet written to Assets\Prueba.png before each test and
 * deleted after. Each cell's left half has a colour that encodes its row and column. Each check
 * draws the current frame into a 40x40 bitmap and reads one pixel from each half. That shows which
 * cell was picked, whether it was mirrored and whether magenta became transparent. A last test
 * checks MakeMagentaTransparent's per-channel tolerance directly.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using Xunit;

namespace TaskbarPet.Tests
{
    public class PetAnimatorTests : IDisposable
    {
        // A 16x16 sheet of 4x4 cells: the left half of each cell has its own colour, the right half is magenta.
        private static readonly string Hoja = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets", "Prueba.png");

        /// <summary>
        /// Red follows the column and green the row, for example Celda(2, 1) = (90, 140, 0). Blue
        /// is 0, so no cell colour is near magenta and no two cells match.
        /// </summary>
        private static Color Celda(int fila, int columna) => Color.FromArgb(40 + 50 * columna, 40 + 50 * fila, 0);

        /// <summary>
        /// xUnit builds a new instance for each test, so the sheet is written before every test and
        /// removed by Dispose after it.
        /// </summary>
        public PetAnimatorTests()
        {
            using (var hoja = new Bitmap(16, 16, PixelFormat.Format32bppArgb))
            {
                for (int x = 0; x < 16; x++)
                    for (int y = 0; y < 16; y++)
                        hoja.SetPixel(x, y, x % 4 < 2 ? Celda(y / 4, x / 4) : Color.FromArgb(255, 0, 255));
                hoja.Save(Hoja, ImageFormat.Png);
            }
        }

        public void Dispose() => File.Delete(Hoja);

        // Draws the current frame as PetForm does, into 40x40, and reads the left and right halves.
        private static (Color izquierda, Color derecha) Dibujar(PetAnimator animador, bool flip = false)
        {
            using (var destino = new Bitmap(40, 40, PixelFormat.Format32bppArgb))
            {
                using (Graphics g = Graphics.FromImage(destino))
                {
                    // Nearest-neighbour sampling with half-pixel offset scales each 4x4 cell
                    // tenfold without blending colours. The coloured half covers x 0–19 and the
                    // magenta half x 20–39, which are read at 10 and 30.
                    g.InterpolationMode = InterpolationMode.NearestNeighbor;
                    g.PixelOffsetMode = PixelOffsetMode.Half;
                    animador.DrawFrame(g, new Rectangle(0, 0, 40, 40), flip);
                }
                return (destino.GetPixel(10, 20), destino.GetPixel(30, 20));
            }
        }

        [Fact]
        public void DibujaLaCeldaDelClipYDelCuadro_YElMagentaSaleTransparente()
        {
            using (var animador = new PetAnimator("Prueba", 4, 4))
            {
                var (izquierda, derecha) = Dibujar(animador);
                Assert.Equal(Celda(0, 0).ToArgb(), izquierda.ToArgb());
                Assert.Equal(0, derecha.A);
                animador.SetClip(PetAnimator.Clips.Jump);
                animador.AdvanceFrame();
                // Jump is the third enum value, so row 2, and one AdvanceFrame gives column 1.
                Assert.Equal(Celda(2, 1).ToArgb(), Dibujar(animador).izquierda.ToArgb());
            }
        }

        [Fact]
        public void LosCuadrosVuelvenAlPrimero_YSetClipDelClipActualConservaElCuadro()
        {
            using (var animador = new PetAnimator("Prueba", 4, 4))
            {
                animador.SetClip(PetAnimator.Clips.Walking);
                // Six advances over 4 columns land on 6 % 4 = 2. Setting Walking again keeps that
                // frame, so the cell is Celda(1, 2). Switching to Run then resets to column 0 of
                // row 3.
                for (int i = 0; i < 6; i++) animador.AdvanceFrame();
                animador.SetClip(PetAnimator.Clips.Walking);
                Assert.Equal(Celda(1, 2).ToArgb(), Dibujar(animador).izquierda.ToArgb());
                animador.SetClip(PetAnimator.Clips.Run);
                Assert.Equal(Celda(3, 0).ToArgb(), Dibujar(animador).izquierda.ToArgb());
            }
        }

        [Fact]
        public void Flip_ReflejaElCuadro()
        {
            using (var animador = new PetAnimator("Prueba", 4, 4))
            {
                // Mirrored, the coloured half lands on the right and the transparent magenta half
                // on the left.
                var (izquierda, derecha) = Dibujar(animador, true);
                Assert.Equal(0, izquierda.A);
                Assert.Equal(Celda(0, 0).ToArgb(), derecha.ToArgb());
            }
        }

        [Fact]
        public void MakeMagentaTransparent_BorraSoloLoQueEstaDentroDeLaToleranciaEnCadaCanal()
        {
            using (var fuente = new Bitmap(3, 1, PixelFormat.Format24bppRgb))
            {
                // With tolerance 10, (250, 5, 250) is within 10 of magenta in every channel and is
                // cleared. (240, 0, 255) is 15 off in red and is kept, as is the green pixel.
                fuente.SetPixel(0, 0, Color.FromArgb(250, 5, 250));
                fuente.SetPixel(1, 0, Color.FromArgb(240, 0, 255));
                fuente.SetPixel(2, 0, Color.FromArgb(10, 200, 30));
                using (Bitmap resultado = ImageProcessor.MakeMagentaTransparent(fuente, 10))
                {
                    Assert.Equal(0, resultado.GetPixel(0, 0).A);
                    Assert.Equal(Color.FromArgb(240, 0, 255).ToArgb(), resultado.GetPixel(1, 0).ToArgb());
                    Assert.Equal(Color.FromArgb(10, 200, 30).ToArgb(), resultado.GetPixel(2, 0).ToArgb());
                }
            }
        }
    }
}
