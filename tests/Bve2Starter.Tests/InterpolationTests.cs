using Xunit;

namespace Bve2Starter.Tests
{
	public class InterpolationTests
	{
		/// <summary>Builds a 24-bit buffer with 4-byte-padded rows from grey values given row by row; -1 is the key colour.</summary>
		private static byte[] Grey(int Width, int Height, params int[] Values)
		{
			int Stride = (3 * Width + 3) >> 2 << 2;
			byte[] Data = new byte[Stride * Height];
			for (int i = 0; i < Values.Length; i++)
			{
				int Offset = i / Width * Stride + 3 * (i % Width);
				Data[Offset] = (byte)(Values[i] < 0 ? 255 : Values[i]);
				Data[Offset + 1] = (byte)(Values[i] < 0 ? 0 : Values[i]);
				Data[Offset + 2] = (byte)(Values[i] < 0 ? 0 : Values[i]);
			}
			return Data;
		}

		/// <summary>Reads pixel x,y of a result as its grey value, or -1 for the key colour.</summary>
		private static int Pixel(byte[] Data, int Width, int x, int y)
		{
			int Offset = y * ((3 * Width + 3) >> 2 << 2) + 3 * x;
			return Data[Offset] == 255 & Data[Offset + 1] == 0 & Data[Offset + 2] == 0 ? -1 : Data[Offset + 2];
		}

		[Fact]
		public void BilinearReplacesOneMissingCornerAndBlendsOneVisibleRowOrColumn()
		{
			// Target pixel 1,1 of a 2x2 to 4x4 enlargement lies at 0.25,0.25; 2,2 at 0.75,0.75.
			byte[] Result = Interpolation.EnlargeBilinear(Grey(2, 2, 0, 100, 200, -1), 2, 2, 8, 4, 4);
			Assert.Equal(65, Pixel(Result, 4, 1, 1));
			Assert.Equal(-1, Pixel(Result, 4, 2, 2));
			Assert.Equal(25, Pixel(Interpolation.EnlargeBilinear(Grey(2, 2, 0, 100, -1, -1), 2, 2, 8, 4, 4), 4, 1, 1));
			Assert.Equal(25, Pixel(Interpolation.EnlargeBilinear(Grey(2, 2, 0, -1, 100, -1), 2, 2, 8, 4, 4), 4, 1, 1));
		}

		[Fact]
		public void DiagonalBlendWeighsTheLowerRightCornerByItsDistance()
		{
			// Only the diagonal is visible; target pixels 3,3 and 4,4 lie a quarter and three
			// quarters of the way from source pixel 1,1 to 2,2.
			byte[] Source = Grey(4, 4, 200, -1, -1, -1, -1, 200, -1, -1, -1, -1, 50, -1, -1, -1, -1, 50);
			foreach (byte[] Result in new byte[][] { Interpolation.EnlargeBilinear(Source, 4, 4, 12, 8, 8), Interpolation.EnlargeBicubic(Source, 4, 4, 12, 8, 8) })
			{
				Assert.Equal(162, Pixel(Result, 8, 3, 3));
				Assert.Equal(87, Pixel(Result, 8, 4, 4));
			}
		}

		[Fact]
		public void BicubicTreatsEveryChannelAlike()
		{
			// A ramp in blue with red flat, and the same with the channels swapped.
			byte[] Blue = new byte[40];
			byte[] Red = new byte[40];
			for (int i = 0; i < 12; i++)
			{
				int Offset = i / 6 * 20 + 3 * (i % 6);
				Blue[Offset] = Red[Offset + 2] = (byte)(40 * (i % 6));
				Blue[Offset + 2] = Red[Offset] = 100;
			}
			byte[] BlueResult = Interpolation.EnlargeBicubic(Blue, 6, 2, 20, 24, 2);
			byte[] RedResult = Interpolation.EnlargeBicubic(Red, 6, 2, 20, 24, 2);
			for (int i = 0; i < BlueResult.Length; i += 3)
			{
				Assert.Equal(new int[] { BlueResult[i], BlueResult[i + 2] }, new int[] { RedResult[i + 2], RedResult[i] });
			}
		}

		[Fact]
		public void BicubicGivesAMirroredImageAMirroredResult()
		{
			// Rows 1 and 4 ramp across, the others are flat: the image is its own mirror top to bottom,
			// and so is the result, up to rounding.
			int[] Values = new int[36];
			for (int i = 0; i < 36; i++)
			{
				Values[i] = i / 6 == 1 | i / 6 == 4 ? 40 * (i % 6) : 100;
			}
			byte[] Result = Interpolation.EnlargeBicubic(Grey(6, 6, Values), 6, 6, 20, 24, 24);
			for (int y = 0; y < 12; y++)
			{
				for (int x = 0; x < 24; x++)
				{
					Assert.InRange(Pixel(Result, 24, x, y) - Pixel(Result, 24, x, 23 - y), -1, 1);
				}
			}
		}

		[Fact]
		public void SupersamplingWeighsPartlyCoveredEdgePixels()
		{
			// Three columns into two: 64 and 32 sixty-fourths, then 32 and 64.
			byte[] Result = Interpolation.ReduceSupersampling(Grey(3, 1, 0, 90, 180), 3, 1, 12, 2, 1);
			Assert.Equal(30, Pixel(Result, 2, 0, 0));
			Assert.Equal(150, Pixel(Result, 2, 1, 0));
		}
	}
}
