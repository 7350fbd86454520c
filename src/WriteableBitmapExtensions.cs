/*
 * Draws a filled rectangle with a two-pixel frame into a WriteableBitmap, one pixel at a time:
 * first every pixel gets the same four bytes, then the outer two rows and columns are overwritten
 * with zeros.
 */
using System.Windows;

using System.Windows.Media.Imaging;

namespace LorraRex {
  public static class WriteableBitmapExtensions {
    /// <summary>
    /// The rectangle must lie within the bitmap; each write passes a 1 by 1 rect with stride 4,
    /// assuming four bytes per pixel.
    /// </summary>
    public static void DrawRectangle(this WriteableBitmap bmp, Int32Rect irect) {
      byte[] data = new byte[4] { 190, 190, 190, 0 };
      Int32Rect irect2 = new Int32Rect(irect.X, irect.Y, 1, 1);
      for (int j = irect.Y; j < irect.Y + irect.Height; j++) {
        irect2.Y = j;
        for (int i = irect.X; i < irect.X + irect.Width; i++) {
          irect2.X = i;
          bmp.WritePixels(irect2, data, 4, 0);
        }
      } // opacity

      data = new byte[4];
      for (int j = irect.Y; j < irect.Y + irect.Height; j++) {
        irect2.Y = j;
        irect2.X = irect.X;
        bmp.WritePixels(irect2, data, 4, 0);
        irect2.X = irect.X + 1;
        bmp.WritePixels(irect2, data, 4, 0);
        // For X 10, Width 50 the frame columns are 10, 11, 58 and 59.
        irect2.X = irect.X + irect.Width - 2;
        bmp.WritePixels(irect2, data, 4, 0);
        irect2.X = irect.X + irect.Width - 1;
        bmp.WritePixels(irect2, data, 4, 0);
      }
      for (int i = irect.X; i < irect.X + irect.Width; i++) {
        irect2.X = i;
        irect2.Y = irect.Y;
        bmp.WritePixels(irect2, data, 4, 0);
        irect2.Y = irect.Y + 1;
        bmp.WritePixels(irect2, data, 4, 0);
        irect2.Y = irect.Y + irect.Height - 2;
        bmp.WritePixels(irect2, data, 4, 0);
        irect2.Y = irect.Y + irect.Height - 1;
        bmp.WritePixels(irect2, data, 4, 0);
      } // borders
    }

  }
}
