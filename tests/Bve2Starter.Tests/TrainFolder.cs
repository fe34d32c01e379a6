using System;
using System.Drawing;
using System.IO;

namespace Bve2Starter.Tests
{
	/// <summary>Makes train folders and bitmaps for the tests in a temporary folder.</summary>
	static class TrainFolder
	{
		/// <summary>Makes a train folder holding panel.cfg with the given lines and the given images.</summary>
		internal static string Make(string[] Config, params Action<string>[] Images)
		{
			string Folder = Path.Combine(Path.GetTempPath(), "Bve2Starter.Tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Folder);
			File.WriteAllLines(Path.Combine(Folder, "panel.cfg"), Config);
			foreach (Action<string> Image in Images)
			{
				Image(Folder);
			}
			return Folder;
		}

		/// <summary>Draws an image that Make saves under Title in the train folder.</summary>
		internal static Action<string> Image(string Title, int Width, int Height, Func<int, int, Color> Pixel)
		{
			return Folder =>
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
					Bitmap.Save(Path.Combine(Folder, Title), System.Drawing.Imaging.ImageFormat.Bmp);
				}
			};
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
