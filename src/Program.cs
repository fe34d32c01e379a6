/*
 * The start of the program. It takes the train folder, the target folder, the target screen
 * size and the interpolation method from the command line and hands them to Resizer.ResizeTrain.
 */
using System;
using System.Globalization;

namespace Bve2Starter
{
	static class Program
	{
		/// <summary>How images are enlarged; reduction always supersamples.</summary>
		internal enum CabInterpolationMethod
		{
			None,
			NearestNeighbor,
			Bilinear,
			Bicubic
		}

		/// <summary>Resizes the train given on the command line.</summary>
		/// <param name="args">SourceFolder TargetFolder TargetWidth TargetHeight Method.</param>
		/// <returns>0 on success, 1 on wrong usage or failure.</returns>
		internal static int Main(string[] args)
		{
			if (args.Length != 5)
			{
				Console.WriteLine("Usage: Bve2Starter.exe SourceFolder TargetFolder TargetWidth TargetHeight None|NearestNeighbor|Bilinear|Bicubic");
				return 1;
			}
			try
			{
				int TargetWidth = int.Parse(args[2], CultureInfo.InvariantCulture);
				int TargetHeight = int.Parse(args[3], CultureInfo.InvariantCulture);
				CabInterpolationMethod Method = (CabInterpolationMethod)Enum.Parse(typeof(CabInterpolationMethod), args[4], true);
				Resizer.ResizeTrain(args[0], args[1], TargetWidth, TargetHeight, Method);
				return 0;
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine(ex.Message.Replace(Environment.NewLine, " "));
				return 1;
			}
		}
	}
}
