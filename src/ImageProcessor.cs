/*
 * Copies a bitmap into a new 32-bit ARGB bitmap, makes every pixel whose red, green and blue each
 * lie within the tolerance of magenta (255, 0, 255) fully transparent, and returns the copy; the
 * source is only read by the draw.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
public static class ImageProcessor
{
    public static Bitmap MakeMagentaTransparent(Bitmap source, int tolerance)
    {
        // 1. Force output to 32-bit ARGB to support transparency
        Bitmap dest = new Bitmap(source.Width, source.Height, PixelFormat.Format32bppArgb);

        using (Graphics g = Graphics.FromImage(dest))
        {
            g.DrawImage(source, 0, 0);
        }

        Rectangle rect = new Rectangle(0, 0, dest.Width, dest.Height);
        BitmapData bmpData = dest.LockBits(rect, ImageLockMode.ReadWrite, dest.PixelFormat);

        // In Format32bppArgb each pixel takes four bytes in blue, green, red, alpha order, so the
        // loop steps by 4 and reads those offsets.
        int bytes = Math.Abs(bmpData.Stride) * dest.Height;
        byte[] rgbValues = new byte[bytes];
        Marshal.Copy(bmpData.Scan0, rgbValues, 0, bytes);

        // Target Color: Magenta (Standard 255, 0, 255)
        byte targetR = 255, targetG = 0, targetB = 255;

        for (int i = 0; i < rgbValues.Length; i += 4)
        {
            byte b = rgbValues[i];
            byte g = rgbValues[i + 1];
            byte r = rgbValues[i + 2];

            // 2. Check if pixel is within tolerance of Magenta
            if (Math.Abs(r - targetR) <= tolerance &&
                Math.Abs(g - targetG) <= tolerance &&
                Math.Abs(b - targetB) <= tolerance)
            {
                // 3. Set Alpha to 0 (Fully Transparent)
                rgbValues[i + 3] = 0;
            }
        }

        Marshal.Copy(rgbValues, 0, bmpData.Scan0, bytes);
        dest.UnlockBits(bmpData);

        return dest;
    }
}
