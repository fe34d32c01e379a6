using System;
using System.Drawing;
using System.IO;

namespace Bve2Starter.Tests
{
	/// <summary>Makes train folders and bitmaps for the tests in a temporary folder.</summary>
	static class TrainFolder
	{
		internal static string Make()
		{
			string Folder = Path.Combine(Path.GetTempPath(), "Bve2Starter.Tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Folder);
			return Folder;
		}

		internal static void Image(string File, int Width, int Height, Func<int, int, Color> Pixel)
		{
			using (Bitmap Bitmap = new Bitmap(Width, Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb))
			{
				for (int y = 0; y < Height; y++)
				{
					for (int x = 0; x < Width; x++)
					{
						Bitmap.SetPixel(x, y, Pixel(x, y));
					}
				}
				Bitmap.Save(File, System.Drawing.Imaging.ImageFormat.Bmp);
			}
		}

		internal static Bitmap Load(string File)
		{
			using (Bitmap Bitmap = new Bitmap(File))
			{
				return new Bitmap(Bitmap);
			}
		}
	}
}
