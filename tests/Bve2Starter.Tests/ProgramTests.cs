/*
 * Runs the program's entry point on a temporary train, once with five arguments and once with
 * four. With five arguments it expects exit code 0, the panel and its numbers doubled for a
 * 960x720 target, and the other train files copied. With four it expects exit code 1.
 */
using System.Drawing;
using System.IO;
using Xunit;

namespace Bve2Starter.Tests
{
	public class ProgramTests
	{
		[Fact]
		public void MainResizesTheTrainAndRejectsAWrongNumberOfArguments()
		{
			string Source = TrainFolder.Make(new string[] { "[Panel]", "Background = panel", "Center = 240,180" }, TrainFolder.Image("panel.bmp", 48, 36, (x, y) => Color.FromArgb(x * 5, y * 7, 100)));
			string Target = Path.Combine(Source, "out");
			File.WriteAllText(Path.Combine(Source, "train.dat"), "train");
			File.WriteAllText(Path.Combine(Source, "horn.wav"), "sound");
			Assert.Equal(0, Program.Main(new string[] { Source, Target, "960", "720", "Bilinear" }));
			Assert.Contains("Center=480,360", File.ReadAllLines(Path.Combine(Target, "panel.cfg")));
			using (Bitmap Panel = TrainFolder.Load(Path.Combine(Target, "panel.bmp")))
			{
				Assert.Equal(new Size(96, 72), Panel.Size);
			}
			Assert.True(File.Exists(Path.Combine(Target, "train.dat")));
			Assert.True(File.Exists(Path.Combine(Target, "horn.wav")));
			// Four arguments fail the count check and return 1 before any parsing, even though the
			// target folder now exists.
			Assert.Equal(1, Program.Main(new string[] { Source, Target, "960", "720" }));
		}
	}
}
