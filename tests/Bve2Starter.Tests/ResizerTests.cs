/*
 * Builds small train folders, runs Resizer.ResizeTrain on them, and checks the output folder's
 * images, panel.cfg lines and file list. The expected values imply a scale factor of target width
 * over 480: 960 doubles, 1920 quadruples, 720 gives 1.5 and 240 halves. The only exception is a
 * panel taken from a resolution subfolder.
 */
using System;
using System.Drawing;
using System.IO;
using Xunit;

namespace Bve2Starter.Tests
{
	public class ResizerTests
	{
		/// <summary>
		/// Pure blue marks the key colour. The tests expect it to stay exact, never blended into
		/// its neighbours.
		/// </summary>
		private static readonly Color Key = Color.FromArgb(0, 0, 255);

		/// <summary>Resizes a train made of these lines and images into its subfolder out, which it returns.</summary>
		private static string Resize(int TargetWidth, Program.CabInterpolationMethod Method, string[] Config, params Action<string>[] Images)
		{
			string Source = TrainFolder.Make(Config, Images);
			string Target = Path.Combine(Source, "out");
			// The height is always three quarters of the width, so every target here is 4:3. For
			// example, 960 gives 720.
			Resizer.ResizeTrain(Source, Target, TargetWidth, TargetWidth * 3 / 4, Method);
			return Target;
		}

		private static Bitmap Load(string Target, string Title)
		{
			// TrainFolder.Load returns a copy and disposes the bitmap read from the file, so the
			// output file can be overwritten or deleted afterwards.
			return TrainFolder.Load(Path.Combine(Target, Title));
		}

		[Fact]
		public void NoneCopiesImagesAndTrainFilesAndRewritesNumbers()
		{
			// The source panel.cfg has spaces around '=' and after commas. The expected output
			// drops them on rewritten numeric lines, keeps the Background line verbatim, and
			// doubles every number, for example 3, 5 becoming 6,10.
			string Source = TrainFolder.Make(new string[] { "[Panel]", "Background = panel", "Center = 240,180", "Corner = 3, 5", "[Needle]", "Radius = 21", "Width = 4", "[Speedometer]", "AtcRadius = 10", "Size = 7,9" }, TrainFolder.Image("panel.bmp", 5, 3, (x, y) => Color.FromArgb(x * 40, y * 60, 7)));
			string Target = Path.Combine(Source, "out");
			foreach (string Name in new string[] { "horn.wav", "train.dat", "train.txt", "train.bmp", "notes.txt", "spare.bmp" })
			{
				File.WriteAllText(Path.Combine(Source, Name), Name);
			}
			Directory.CreateDirectory(Target);
			// The expected listing has no stale.txt, so the target folder's earlier contents
			// should not survive a run.
			File.WriteAllText(Path.Combine(Target, "stale.txt"), "old");
			Resizer.ResizeTrain(Source, Target, 960, 720, Program.CabInterpolationMethod.None);
			// With None the image bytes are expected unchanged, even though the config numbers
			// double.
			Assert.Equal(File.ReadAllBytes(Path.Combine(Source, "panel.bmp")), File.ReadAllBytes(Path.Combine(Target, "panel.bmp")));
			Assert.Equal(new string[] { "[Panel]", "Background = panel", "Center=480,360", "Corner=6,10", "[Needle]", "Radius=42", "Width=8", "[Speedometer]", "AtcRadius=20", "Size=14,18" }, File.ReadAllLines(Path.Combine(Target, "panel.cfg")));
			string[] Copied = Directory.GetFiles(Target);
			Array.Sort(Copied, StringComparer.Ordinal);
			// notes.txt and spare.bmp are missing from the expected listing, but horn.wav and the
			// train.* files are present.
			Assert.Equal(new string[] { "horn.wav", "panel.bmp", "panel.cfg", "train.bmp", "train.dat", "train.txt" }, Array.ConvertAll(Copied, Path.GetFileName));
		}

		[Fact]
		public void NearestNeighborEnlargementKeepsSolidColours()
		{
			string Target = Resize(960, Program.CabInterpolationMethod.NearestNeighbor, new string[] { "[Panel]" }, TrainFolder.Image("panel.bmp", 10, 6, (x, y) => x < 5 ? Color.Red : Color.Lime));
			using (Bitmap Panel = Load(Target, "panel.bmp"))
			{
				Assert.Equal(new Size(20, 12), Panel.Size);
				// Factor 2 gives 20x12. Column 4 comes from source column 2 (red) and column 15
				// from source column 7 (lime), both away from the colour edge.
				Assert.Equal(Color.Red.ToArgb(), Panel.GetPixel(4, 6).ToArgb());
				Assert.Equal(Color.Lime.ToArgb(), Panel.GetPixel(15, 6).ToArgb());
			}
		}

		[Fact]
		public void BilinearEnlargementBlendsVisiblePixelsAndKeepsTheKeyColour()
		{
			// Target columns 1, 2 and 4 lie at source positions 0.25, 0.75 and 1.75.
			string Target = Resize(960, Program.CabInterpolationMethod.Bilinear, new string[] { "[Panel]" }, TrainFolder.Image("panel.bmp", 3, 2, (x, y) => x == 0 ? Color.Black : x == 1 ? Color.FromArgb(200, 200, 200) : Key));
			using (Bitmap Panel = Load(Target, "panel.bmp"))
			{
				Assert.Equal(new Size(6, 4), Panel.Size);
				// Column 1 at 0.25 gives 0.75 × 0 + 0.25 × 200 = 50. Column 2 at 0.75 gives 150.
				Assert.Equal(Color.FromArgb(50, 50, 50).ToArgb(), Panel.GetPixel(1, 1).ToArgb());
				Assert.Equal(Color.FromArgb(150, 150, 150).ToArgb(), Panel.GetPixel(2, 1).ToArgb());
				// Column 4 lies nearer the key column than the grey one and is expected to stay
				// the key colour rather than a blend.
				Assert.Equal(Key.ToArgb(), Panel.GetPixel(4, 2).ToArgb());
			}
		}

		[Fact]
		public void BicubicEnlargementKeepsARampLinearAndTheKeyColour()
		{
			string Target = Resize(1920, Program.CabInterpolationMethod.Bicubic, new string[] { "[Panel]" }, TrainFolder.Image("panel.bmp", 7, 2, (x, y) => x < 6 ? Color.FromArgb(40 * x, 40 * x, 40 * x) : Key));
			using (Bitmap Panel = Load(Target, "panel.bmp"))
			{
				Assert.Equal(new Size(28, 8), Panel.Size);
				for (int x = 2; x < 22; x++)
				{
					// Factor 4 puts target x at source x/4 - 0.375. On the 40-per-column ramp that
					// gives 10x - 15, checked to within one for x from 2 to 21.
					Assert.InRange(Panel.GetPixel(x, 4).R, 10 * x - 16, 10 * x - 14);
				}
				// Column 25 maps to source 5.875, next to the key column 6, and must stay key.
				Assert.Equal(Key.ToArgb(), Panel.GetPixel(25, 4).ToArgb());
			}
		}

		[Fact]
		public void ReductionAveragesVisiblePixelsAndKeepsKeySpans()
		{
			Color[] Block = new Color[] { Color.FromArgb(100, 100, 100), Color.FromArgb(200, 200, 200), Key, Color.Black };
			// Factor 0.5 turns each 2x2 block into one pixel. Bicubic is requested, but the result
			// is expected to be an average.
			string Target = Resize(240, Program.CabInterpolationMethod.Bicubic, new string[] { "[Panel]" }, TrainFolder.Image("panel.bmp", 4, 4, (x, y) => x < 2 & y < 2 ? Block[2 * y + x] : Key));
			using (Bitmap Panel = Load(Target, "panel.bmp"))
			{
				Assert.Equal(new Size(2, 2), Panel.Size);
				// The key pixel is left out of the average: (100 + 200 + 0) / 3 = 100.
				Assert.Equal(Color.FromArgb(100, 100, 100).ToArgb(), Panel.GetPixel(0, 0).ToArgb());
				// A block made only of key pixels stays key.
				Assert.Equal(Key.ToArgb(), Panel.GetPixel(1, 0).ToArgb());
			}
		}

		[Fact]
		public void PanelFolderIsTheSmallestReachingTheTargetOrTheLargest()
		{
			string Source = TrainFolder.Make(new string[] { "[Panel]", "Center = 48,0" });
			string Target = Path.Combine(Source, "out");
			foreach (int Width in new int[] { 640, 1024, 1280 })
			{
				Directory.CreateDirectory(Path.Combine(Source, "p" + Width));
				// Each subfolder's Center is its width divided by 8, so the output shows which
				// panel.cfg was read: 80, 128 or 160.
				File.WriteAllLines(Path.Combine(Source, "p" + Width, "panel.cfg"), new string[] { "[Panel]", "Center = " + Width / 8 + ",0" });
			}
			File.WriteAllLines(Path.Combine(Source, "reschanger2train.cfg"), new string[] { "[resolutions]", "640 = p640", "1024 = p1024", "1280 = p1280" });
			Resizer.ResizeTrain(Source, Target, 1024, 768, Program.CabInterpolationMethod.None);
			// 1024 matches p1024 exactly, so its Center of 128 is kept unscaled.
			Assert.Contains("Center=128,0", File.ReadAllLines(Path.Combine(Target, "panel.cfg")));
			Resizer.ResizeTrain(Source, Target, 1920, 1440, Program.CabInterpolationMethod.None);
			// No listed folder reaches 1920, so the largest, p1280, is scaled by 1920 / 1280: 160
			// × 1.5 = 240.
			Assert.Contains("Center=240,0", File.ReadAllLines(Path.Combine(Target, "panel.cfg")));
			File.Delete(Path.Combine(Source, "reschanger2train.cfg"));
			Resizer.ResizeTrain(Source, Target, 960, 720, Program.CabInterpolationMethod.None);
			// Without reschanger2train.cfg the root panel.cfg is used: 48 × 2 = 96.
			Assert.Contains("Center=96,0", File.ReadAllLines(Path.Combine(Target, "panel.cfg")));
		}

		[Fact]
		public void SectionsGiveTheirOwnImageSizes()
		{
			// Factor 1.5; plain scaling would give 45x150, 24x300 and 96x50, whether the Width and
			// Size lines come after their images or before them.
			foreach (string[] Config in new string[][] { new string[] { "[BrakeIndicator]", "Image = needle", "Width = 15", "[DigitalIndicator]", "Number = digits", "Size = 16, 7", "[Speedometer]", "Atc = atc" }, new string[] { "[BrakeIndicator]", "Width = 15", "Image = needle", "[DigitalIndicator]", "Size = 16, 7", "Number = digits", "[Speedometer]", "Atc = atc" } })
			{
				// A width of 720 gives factor 1.5.
				string Target = Resize(720, Program.CabInterpolationMethod.Bilinear, Config,
					TrainFolder.Image("needle.bmp", 30, 100, (x, y) => Color.Gray), TrainFolder.Image("digits.bmp", 16, 200, (x, y) => Color.Gray), TrainFolder.Image("atc.bmp", 64, 33, (x, y) => Color.Gray));
				// Each expected size differs from the plain 1.5 scaling listed above, and both
				// line orders must give the same sizes.
				foreach (Tuple<string, Size> Expected in new Tuple<string, Size>[] { Tuple.Create("needle.bmp", new Size(44, 150)), Tuple.Create("digits.bmp", new Size(24, 286)), Tuple.Create("atc.bmp", new Size(97, 50)) })
				{
					using (Bitmap Bitmap = Load(Target, Expected.Item1))
					{
						Assert.Equal(Expected.Item2, Bitmap.Size);
					}
				}
			}
		}

		[Fact]
		public void BackgroundKeyChoosesTheImageScaledForThePanel()
		{
			string Target = Resize(960, Program.CabInterpolationMethod.Bilinear, new string[] { "[Panel]" }, TrainFolder.Image("panel.bmp", 4, 3, (x, y) => Color.Gray));
			using (Bitmap Panel = Load(Target, "panel.bmp"))
			{
				// With no Background line, panel.bmp is still resized: 4x3 becomes 8x6.
				Assert.Equal(new Size(8, 6), Panel.Size);
			}
			Target = Resize(960, Program.CabInterpolationMethod.Bilinear, new string[] { "[Panel]", "Background = cab.bmp" }, TrainFolder.Image("panel.bmp", 4, 3, (x, y) => Color.Gray), TrainFolder.Image("cab.bmp", 5, 2, (x, y) => Color.Gray));
			using (Bitmap Cab = Load(Target, "cab.bmp"))
			{
				Assert.Equal(new Size(10, 4), Cab.Size);
			}
			// Once Background names cab.bmp, panel.bmp is expected to be left out of the target
			// folder entirely.
			Assert.False(File.Exists(Path.Combine(Target, "panel.bmp")));
		}

		[Fact]
		public void MissingImagesAreSkippedAndABadNeedleWidthFallsBackToFactor()
		{
			string Target = Resize(960, Program.CabInterpolationMethod.Bilinear, new string[] { "[Panel]", "Background = gone", "Center = 1,2" });
			// A Background naming an absent image does not stop the run, and the other lines are
			// still scaled.
			Assert.Contains("Center=2,4", File.ReadAllLines(Path.Combine(Target, "panel.cfg")));
			string Source = TrainFolder.Make(new string[] { "[BrakeIndicator]", "Image = needle", "Width = wide" }, TrainFolder.Image("needle.bmp", 30, 10, (x, y) => Color.Gray));
			Target = Path.Combine(Source, "out");
			// A non-numeric Width makes ResizeTrain throw FormatException out to the caller.
			Assert.Throws<FormatException>(() => Resizer.ResizeTrain(Source, Target, 960, 720, Program.CabInterpolationMethod.Bilinear));
			using (Bitmap Needle = Load(Target, "needle.bmp"))
			{
				// The needle was already written at plain factor 2, 30x10 becoming 60x20, before
				// the failure.
				Assert.Equal(new Size(60, 20), Needle.Size);
			}
			// The exception comes before panel.cfg is written, so no config reaches the target.
			Assert.False(File.Exists(Path.Combine(Target, "panel.cfg")));
		}
	}
}
