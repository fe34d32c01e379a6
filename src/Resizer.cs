/*
 * Builds a resized copy of a train. It clears the target folder, copies the sound and train
 * definition files, and picks a panel folder whose reference width best fits the target width.
 * That folder's panel.cfg is read once into trimmed lines, which drive two passes: one checks
 * whether [panel] names a background, and one resizes every referenced image and rewrites
 * coordinate and size values in place. Images go through two ResizeImage overloads. The factor
 * overload computes a pixel size and hands it to the pixel overload, which shrinks or enlarges the
 * image through 24-bit byte buffers. The rewritten lines are then saved as panel.cfg in the target
 * folder.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Globalization;
using System.Drawing;

namespace Bve2Starter
{
	class Resizer
	{
		/// <summary>Resizes a train.</summary>
		/// <param name="SourceFolder">The folder where the train is located, and currently not resized.</param>
		/// <param name="TargetFolder">The folder where the resized train shall be placed.</param>
		/// <param name="TargetWidth">The target width in pixels.</param>
		/// <param name="TargetHeight">The target height in pixels.</param>
		/// <param name="Method">The interpolation method.</param>
		internal static void ResizeTrain(string SourceFolder, string TargetFolder, int TargetWidth, int TargetHeight, Program.CabInterpolationMethod Method)
		{
			// initialize
			DeleteFolder(TargetFolder);
			// Passing false copies only sounds and train definition files. Panel images and
			// panel.cfg reach the target only through ResizeImage and the final write, so the
			// DeleteFolder call before this is what keeps files from an earlier run from
			// lingering.
			CopyFolder(SourceFolder, TargetFolder, false);
			// find panel
			int ReferenceWidth;
			// When no usable reschanger2train.cfg exists, this returns the train folder itself
			// with a reference width of 480, so Factor is then relative to 480 pixels.
			string PanelFolder = GetPanelFolder(SourceFolder, TargetWidth, out ReferenceWidth);
		


			// load config
			string[] Lines = System.IO.File.ReadAllLines(Path.Combine(PanelFolder, "panel.cfg"), System.Text.Encoding.Default);
			// Trimming first lets the bracket and '=' checks ignore indentation; these trimmed
			// lines are also what gets written back.
			for (int i = 0; i < Lines.Length; i++)
			{
				Lines[i] = Lines[i].Trim();
			}
			// The width and size scans below read the values as given, since this pass rewrites
			// Lines in place and such a line may come before the image it measures.
			string[] SourceLines = (string[])Lines.Clone();
			// resize
			string CurrentSection = "";
			// For example, a target of 1024 with a reference of 640 gives 1.6. Every coordinate,
			// size and image below is scaled by this unless a special case computes its own pixel
			// size.
			double Factor = (double)TargetWidth / ReferenceWidth;
			// check if background exists
			bool HasBackground = false;
			for (int i = 0; i < Lines.Length; i++)
			{
				// A line counts as a section header only when it is bracketed at both ends; the
				// name is trimmed and lowercased before comparison.
				if (Lines[i].StartsWith("[") & Lines[i].EndsWith("]"))
				{
					CurrentSection = Lines[i].Substring(1, Lines[i].Length - 2).Trim().ToLowerInvariant();
				}
				else if (CurrentSection == "panel")
				{
					int j = Lines[i].IndexOf("=");
					if (j > 0)
					{
						string Key = Lines[i].Substring(0, j).TrimEnd();
						// Only a background key inside [panel] counts, and once it is found the
						// scan stops because this pass needs nothing else.
						if (String.Equals(Key, "background", StringComparison.InvariantCultureIgnoreCase))
						{
							HasBackground = true;
							break;
						}
					}
				}
			}
			// adjust background
			if (!HasBackground)
			{
				// Without a background key, panel.bmp is scaled by Factor. Any exception from
				// loading or saving it is swallowed, so a panel without that file still proceeds.
				try
				{
					ResizeImage("panel.bmp", PanelFolder, TargetFolder, Factor, Factor, Method);
				}
				catch
				{
				}
			}
			// adjust other textures
			CurrentSection = "";
			// BlockStart marks the first line after the current header, so the special cases below
			// can scan their own section for sibling keys, stopping at the next header.
			int BlockStart = 0;
			for (int i = 0; i < Lines.Length; i++)
			{
				if (Lines[i].StartsWith("[") & Lines[i].EndsWith("]"))
				{
					//Start of a new section
					CurrentSection = Lines[i].Substring(1, Lines[i].Length - 2).Trim().ToLowerInvariant();
					//Indicates where to start looking for other parameters within this section
					BlockStart = i + 1;
				}
				else
				{
					// The check j > 0 skips lines with no '=' and lines whose key would be empty.
					int j = Lines[i].IndexOf("=");
					if (j > 0)
					{
						string Key = Lines[i].Substring(0, j).TrimEnd();
						string Value = Lines[i].Substring(j + 1).TrimStart();
						// Keys match case-insensitively, but rewritten lines keep the original key
						// spelling and lose any spaces around '='.
						switch (Key.ToLowerInvariant())
						{
							// For image keys, the file named by Value is resized into the target
							// folder. Three section and key pairs get their own pixel size; every
							// other image uses Factor in both directions.
							case "atc":
							case "background":
							case "cover":
							case "image":
							case "number":
							case "turnoff":
							case "turnon":
								if (CurrentSection == "brakeindicator" & String.Equals(Key, "image", StringComparison.InvariantCultureIgnoreCase))
								{
									// needle; resize by width instead of factor
									bool SuccessfulResize = false;
									int NeedleWidth = 0;
									int NeedleHeight = 0;
									// Takes the first width key in this section that parses and
									// whose image loads. A failure continues to the next line,
									// while success breaks out of the scan.
									for (int k = BlockStart; k < Lines.Length; k++)
									{
										if (SourceLines[k].StartsWith("[") & SourceLines[k].EndsWith("]"))
										{
											break;
										}
										else
										{
											int l = SourceLines[k].IndexOf("=");
											if (l > 0)
											{
												string Key2 = SourceLines[k].Substring(0, l).TrimEnd().ToLowerInvariant();
												if (Key2 == "width")
												{
													string Value2 = SourceLines[k].Substring(l + 1).TrimStart();
													try
													{
														int SliceWidth = int.Parse(Value2, CultureInfo.InvariantCulture);
														string Title = Value;
														if (Path.GetExtension(Title).Length == 0)
														{
															Title = Title + ".bmp";
														}
														string Path2 = Path.Combine(PanelFolder, Title);
														int Width;
														int Height;
														using (Bitmap Image = (Bitmap)Bitmap.FromFile(Path2))
														{
															Width = Image.Width;
															Height = Image.Height;
														}
														// f is how many configured widths fit across the
														// image. Example: width 15, image 30x100, Factor 1.5
														// gives f = 2. Math.Round rounds 22.5 to even,
														// giving 22, so the needle becomes 44x150.
														double f = (double)Width / SliceWidth;
														SliceWidth = (int)Math.Round(SliceWidth * Factor);
														NeedleWidth = (int)Math.Round(SliceWidth * f);
														NeedleHeight = (int)Math.Round(Height * Factor);
														SuccessfulResize = true;
													}
													catch
													{
														continue;
													}
													break;
												}
											}
										}
									}
									// Without a usable width key, the needle falls back to plain
									// Factor scaling.
									if (SuccessfulResize)
									{
										ResizeImage(Value, PanelFolder, TargetFolder, NeedleWidth, NeedleHeight, Method);
									}
									else
									{
										ResizeImage(Value, PanelFolder, TargetFolder, Factor, Factor, Method);
									}
								}
								else if (CurrentSection == "digitalindicator" & String.Equals(Key, "number", StringComparison.InvariantCultureIgnoreCase))
								{
									bool SuccessfulResize = false;
									int NumbersWidth = 0;
									int NumbersHeight = 0;
									// Looks for the first size key in this section. The part after
									// its comma is the value the image height is measured against.
									for (int k = BlockStart; k < Lines.Length; k++)
									{
										if (SourceLines[k].StartsWith("[") & SourceLines[k].EndsWith("]"))
										{
											break;
										}
										int l = SourceLines[k].IndexOf("=");
										if (l > 0)
										{
											string Key2 = SourceLines[k].Substring(0, l).TrimEnd().ToLowerInvariant();
											if (Key2 == "size")
											{
												string Value2 = SourceLines[k].Substring(l + 1).TrimStart();
												try
												{
													// With no comma, IndexOf returns -1 and Substring(0)
													// passes the whole value to the parse.
													int f = Value2.IndexOf(",");
													if (l > 0)
													{
														string HeightString = Value2.Substring(f + 1).TrimStart();
														int SliceHeight = int.Parse(HeightString, CultureInfo.InvariantCulture);
														string Title = Value;
														if (Path.GetExtension(Title).Length == 0)
														{
															Title = Title + ".bmp";
														}
														string Path2 = Path.Combine(PanelFolder, Title);
														int Width;
														int Height;
														using (Bitmap Image = (Bitmap)Bitmap.FromFile(Path2))
														{
															Width = Image.Width;
															Height = Image.Height;
														}
														// Example: size part 20, image 16x200, Factor 1.5.
														// Then g = 10, the scaled part is 30, and the target
														// is 24 wide by 300 high, so the height stays an
														// exact multiple of the scaled value.
														double g = (double)Height / SliceHeight;
														SliceHeight = (int)Math.Round(SliceHeight * Factor);
														NumbersHeight = (int)Math.Round(SliceHeight * g);
														NumbersWidth = (int)Math.Round(Width * Factor);
														SuccessfulResize = true;
														break;
													}
													else
													{
														SuccessfulResize = true;
														break;
													}
												}
												catch
												{
													continue;
												}
											}
										}
									}
									if (SuccessfulResize)
									{
										ResizeImage(Value, PanelFolder, TargetFolder, NumbersWidth, NumbersHeight, Method);
									}
									else
									{
										ResizeImage(Value, PanelFolder, TargetFolder, Factor, Factor, Method);
									}
								}
								else if (CurrentSection == "speedometer" & String.Equals(Key, "atc", StringComparison.InvariantCultureIgnoreCase))
								{
									bool SuccessfulResize = false;
									int AtcWidth = 0;
									int AtcHeight = 0;
									// Finding any atc key in this section triggers the
									// computation. Its own value is never read; the image name
									// comes from the outer Value.
									for (int k = BlockStart; k < Lines.Length; k++)
									{
										if (Lines[k].StartsWith("[") & Lines[k].EndsWith("]"))
										{
											break;
										}
										int l = Lines[k].IndexOf("=");
										if (l > 0)
										{
											string Key2 = Lines[k].Substring(0, l).TrimEnd().ToLowerInvariant();
											if (Key2 == "atc")
											{
												try
												{
													string Title = Value;
													if (Path.GetExtension(Title).Length == 0)
													{
														Title = Title + ".bmp";
													}

													string path = Path.Combine(PanelFolder, Title);
													int w;
													int h;

													using (Bitmap bitmap = (Bitmap)Bitmap.FromFile(path))
													{
														w = bitmap.Width;
														h = bitmap.Height;
													}


													// The height is scaled first, and the width is
													// derived from that rounded height times the aspect
													// ratio. Example: a 64x32 image at Factor 1.5 gives
													// height 48, ratio 2 and width 96.
													int g = (int)Math.Round(h * Factor);
													double f = (double)w / h;
													AtcWidth = (int)Math.Round(g * f);
													AtcHeight = (int)Math.Round(h * Factor);
													SuccessfulResize = true;
												}
												catch
												{
													continue;
												}
												break;
											}
										}
									}
									if (SuccessfulResize)
									{
										ResizeImage(Value, PanelFolder, TargetFolder, AtcWidth, AtcHeight, Method);
									}
									else
									{
										ResizeImage(Value, PanelFolder, TargetFolder, Factor, Factor, Method);
									}
								}
								else
								{
									ResizeImage(Value, PanelFolder, TargetFolder, Factor, Factor, Method);
								}
								break;
							case "atcradius":
							case "radius":
							case "width":
								{
									// A single number is scaled and rounded half to even. A value
									// that is not an integer throws out of ResizeTrain, and
									// panel.cfg is then never written.
									int Number = int.Parse(Value, CultureInfo.InvariantCulture);
									Number = (int)Math.Round(Number * Factor);
									Lines[i] = Key + "=" + Number.ToString(CultureInfo.InvariantCulture);
								}
								break;
							case "center":
							case "corner":
							case "size":
								{
									// Both parts of an x,y pair scale by the same Factor, so
									// center=120,80 at 1.6 becomes 192,128. A value whose comma is
									// missing or comes first is left unchanged.
									int j2 = Value.IndexOf(",");
									if (j2 > 0)
									{
										string XString = Value.Substring(0, j2).TrimEnd();
										string YString = Value.Substring(j2 + 1).TrimStart();
										int x = int.Parse(XString, CultureInfo.InvariantCulture);
										int y = int.Parse(YString, CultureInfo.InvariantCulture);
										x = (int)Math.Round(x * Factor);
										y = (int)Math.Round(y * Factor);
										Lines[i] = Key + "=" + x.ToString(CultureInfo.InvariantCulture) + "," + y.ToString(CultureInfo.InvariantCulture);
									}
								}
								break;
						}
					}
				}
			}
			// save
			System.IO.File.WriteAllLines(Path.Combine(TargetFolder, "panel.cfg"), Lines, System.Text.Encoding.Default);
		}
		
		/// <summary>Gets the most suitable panel folder.</summary>
		/// <param name="Folder">The train folder to check.</param>
		/// <param name="Width">The target width in pixels.</param>
		/// <param name="ReferenceWidth">Returns the width of the panel reference texture in pixels.</param>
		private static string GetPanelFolder(string Folder, int Width, out int ReferenceWidth)
		{
			try
			{
				// 480 is the starting reference width, and it is also what the method returns when
				// the file is missing or cannot be read.
				int rWidth = 480;
				string Path = Folder;
				string File = System.IO.Path.Combine(Folder, "reschanger2train.cfg");
				string[] Lines = System.IO.File.ReadAllLines(File, System.Text.Encoding.Default);
				string CurrentSection = "";
				for (int i = 0; i < Lines.Length; i++)
				{
					Lines[i] = Lines[i].Trim();
					if (Lines[i].StartsWith("[") & Lines[i].EndsWith("]"))
					{
						// The name inside the brackets is lowercased but not trimmed, so only an
						// exact [resolutions] header selects the section.
						CurrentSection = Lines[i].Substring(1, Lines[i].Length - 2).ToLowerInvariant();
					}
					else
					{
						int j = Lines[i].IndexOf("=");
						if (j > 0)
						{
							string Key = Lines[i].Substring(0, j).TrimEnd().ToLowerInvariant();
							string Value = Lines[i].Substring(j + 1).TrimStart();
							switch (CurrentSection)
							{
								case "resolutions":
									{
										// Each entry maps a reference width, given as the key, to
										// a panel subfolder. A non-integer key throws, and the
										// catch then discards every entry and returns the
										// defaults.
										int rw2 = int.Parse(Key, CultureInfo.InvariantCulture);
										// & binds tighter than |. An entry is taken when it
										// reaches Width but is narrower than the current pick, or
										// when the current pick is below Width and the entry is
										// not narrower. For Width 1024 with entries 640, 1024 and
										// 1280 in that order: 640 replaces 480, 1024 replaces 640,
										// and 1280 is rejected. The result is the smallest width
										// reaching the target, or the largest when none does.
										if (rw2 >= Width & rw2 <= rWidth | rw2 >= rWidth & rWidth < Width)
										{
											rWidth = rw2;
											Path = System.IO.Path.Combine(Folder, Value);
										}
									}
									break;
							}
						}
					}
				}
				ReferenceWidth = rWidth;
				return Path;
			}
			catch
			{
				ReferenceWidth = 480;
				return Folder;
			}
		}
		/// <summary>Recursively deletes a folder.</summary>
		/// <param name="Folder">The absolute path to the folder.</param>
		internal static void DeleteFolder(string Folder)
		{
			// All errors are swallowed, so a missing folder simply returns. Files lose attributes
			// such as read-only before deletion, and subfolders go recursively. The final
			// non-recursive Directory.Delete quietly does nothing useful if anything is left.
			try
			{
				string[] Files = System.IO.Directory.GetFiles(Folder);
				for (int i = 0; i < Files.Length; i++)
				{
					try
					{
						System.IO.File.SetAttributes(Files[i], System.IO.FileAttributes.Normal);
						System.IO.File.Delete(Files[i]);
					}
					catch
					{
					}
				}
				string[] Dirs = System.IO.Directory.GetDirectories(Folder);
				foreach (string bd in Dirs)
				{
					DeleteFolder(bd);
				}
				System.IO.Directory.Delete(Folder);

			}
			catch
			{
			}
		}
		/// <summary>Copies a folder.</summary>
		/// <param name="SourceFolder">The source folder to copy.</param>
		/// <param name="TargetFolder">The target folder, to which files shall be copied.</param>
		/// <param name="CopyAllFiles">Whether all files shall be copied, even those that aren't of immediate importance.</param>
		internal static void CopyFolder(string SourceFolder, string TargetFolder, bool CopyAllFiles)
		{
			// Only top-level files are considered; subfolders of the source are not copied.
			System.IO.Directory.CreateDirectory(TargetFolder);
			string[] Files = System.IO.Directory.GetFiles(SourceFolder);
			for (int i = 0; i < Files.Length; i++)
			{
				string Name = System.IO.Path.GetFileName(Files[i]).ToLowerInvariant();
				string Extension = System.IO.Path.GetExtension(Files[i]).ToLowerInvariant();
				// & binds tighter than |, so CopyAllFiles gates only the bracketed group, while
				// sounds and the train files are always copied. Target names are lowercased.
				if (Extension == ".wav" | Name == "train.bmp" | Name == "train.dat" | Name == "train.txt" | CopyAllFiles & (Extension == ".bmp" | Name == "panel.cfg" | Name == "panel.bmp"))
				{
					string TargetFile = Path.Combine(TargetFolder, Name);
					// Clearing attributes on an existing target lets File.Copy overwrite a
					// read-only file. Setting Normal afterwards keeps the copy deletable by
					// DeleteFolder on a later run.
					if (File.Exists(TargetFile))
					{
						File.SetAttributes(TargetFile, FileAttributes.Normal);
					}
					File.Copy(Files[i], TargetFile, true);
					File.SetAttributes(TargetFile, FileAttributes.Normal);
				}
			}
			
		}
		/// <summary>
		/// Turns scale factors into a pixel size by rounding each source dimension, so a 300x200
		/// image at 1.6 becomes 480x320, then passes that to the int overload. A missing source
		/// file does nothing. Calls with double arguments land here and calls with int arguments
		/// land below, so changing an argument's type switches which overload runs.
		/// </summary>
		private static void ResizeImage(string Title, string SourceFolder, string TargetFolder, double FactorX, double FactorY, Program.CabInterpolationMethod Method)
		{
			if (Path.GetExtension(Title).Length == 0)
			{
				Title = Title + ".bmp";
			}
			string SourcePath = Path.Combine(SourceFolder, Title);
			if (File.Exists(SourcePath))
			{
				int Width, Height;
				using (Bitmap Image = (Bitmap)Bitmap.FromFile(SourcePath))
				{
					Width = (int)Math.Round(Image.Width * FactorX);
					Height = (int)Math.Round(Image.Height * FactorY);
				}
				ResizeImage(Title, SourceFolder, TargetFolder, Width, Height, Method);
			}
		}
		private static void ResizeImage(string Title, string SourceFolder, string TargetFolder, int TargetWidth, int TargetHeight, Program.CabInterpolationMethod Method)
		{
			// A title without an extension gets .bmp. A title may include subfolders, which is why
			// the target directory is created below and errors from that are ignored.
			if (Path.GetExtension(Title).Length == 0)
			{
				Title = Title + ".bmp";
			}
			string SourcePath = Path.Combine(SourceFolder, Title);
			if (File.Exists(SourcePath))
			{
				string TargetPath = System.IO.Path.Combine(TargetFolder, Title);
				try
				{
					System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(TargetPath));
				}
				catch
				{
				}
				// With None, the source is copied byte for byte and the requested size is ignored.
				if (Method != Program.CabInterpolationMethod.None)
				{
					using (Bitmap Image = (Bitmap)Bitmap.FromFile(SourcePath))
					{
						int Width = Image.Width;
						int Height = Image.Height;
						// Supersampling reduction runs only when both dimensions shrink. Otherwise
						// the enlarge branch handles the whole image, even if one dimension
						// shrinks. Every branch writes BMP format under the given title.
						if (Width > TargetWidth & Height > TargetHeight)
						{
							// reduce size
							byte[] d = BitmapToByteArray(Image, out int Stride);
							byte[] Data = Interpolation.ReduceSupersampling(d, Width, Height, Stride, TargetWidth, TargetHeight);
							using (Bitmap Bitmap = ByteArrayToBitmap(Data, TargetWidth, TargetHeight))
							{
								Bitmap.Save(TargetPath, System.Drawing.Imaging.ImageFormat.Bmp);
							}
						}
						else
						{
							// enlarge
							switch (Method)
							{
								case Program.CabInterpolationMethod.NearestNeighbor:
									using (Bitmap bitmap = new Bitmap(TargetWidth, TargetHeight, System.Drawing.Imaging.PixelFormat.Format24bppRgb))
									{
										using (Graphics g = Graphics.FromImage(bitmap))
										{
											g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
											g.DrawImage(Image, new Rectangle(0, 0, TargetWidth + 1, TargetHeight + 1), new Rectangle(0, 0, Width, Height), GraphicsUnit.Pixel);
										}
										bitmap.Save(TargetPath, System.Drawing.Imaging.ImageFormat.Bmp);
									}
									break;
								case Program.CabInterpolationMethod.Bilinear:
									{
										// The interpolation result is treated as a buffer for the
										// target size, because ByteArrayToBitmap copies the target
										// bitmap's full Stride times Height bytes from it.
										byte[] d = BitmapToByteArray(Image, out int Stride);
										byte[] Data = Interpolation.EnlargeBilinear(d, Width, Height, Stride, TargetWidth, TargetHeight);
										using (Bitmap Bitmap = ByteArrayToBitmap(Data, TargetWidth, TargetHeight))
										{
											Bitmap.Save(TargetPath, System.Drawing.Imaging.ImageFormat.Bmp);
										}
									}
									break;
								case Program.CabInterpolationMethod.Bicubic:
									{
										byte[] d = BitmapToByteArray(Image, out int Stride);
										byte[] Data = Interpolation.EnlargeBicubic(d, Width, Height, Stride, TargetWidth, TargetHeight);
										using (Bitmap Bitmap = ByteArrayToBitmap(Data, TargetWidth, TargetHeight))
										{
											Bitmap.Save(TargetPath, System.Drawing.Imaging.ImageFormat.Bmp);
										}
									}
									break;
							}
						}
					}
				}
				else
				{
					File.Copy(SourcePath, TargetPath, true);
				}
			}
		}

		/// <summary>
		/// Redrawing into a 24bpp bitmap fixes the layout at three bytes per pixel, with each row
		/// padded to Stride, whatever the source format; there is no alpha channel. For example, a
		/// width of 10 gives 30 bytes of pixels in a 32-byte stride. The returned array holds
		/// Stride times Height bytes.
		/// </summary>
		private static byte[] BitmapToByteArray(Bitmap Bitmap, out int Stride)
		{
			int Width = Bitmap.Width;
			int Height = Bitmap.Height;
			Bitmap converted = new Bitmap(Width, Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
			Graphics graphics = Graphics.FromImage(converted);
			graphics.DrawImage(Bitmap, new Rectangle(0, 0, Width, Height), new Rectangle(0, 0, Width, Height), GraphicsUnit.Pixel);
			graphics.Dispose();
			System.Drawing.Imaging.BitmapData data = converted.LockBits(new Rectangle(0, 0, Width, Height), System.Drawing.Imaging.ImageLockMode.ReadOnly, converted.PixelFormat);
			Stride = data.Stride;
			byte[] ReturnValue = new byte[Stride * Height];
			System.Runtime.InteropServices.Marshal.Copy(data.Scan0, ReturnValue, 0, Stride * Height);
			converted.UnlockBits(data);
			converted.Dispose();
			return ReturnValue;
		}

		/// <summary>
		/// The caller owns the returned bitmap and must dispose it. Data must hold at least Stride
		/// times Height bytes, laid out in the same padded rows that BitmapToByteArray produces for
		/// this width.
		/// </summary>
		private static Bitmap ByteArrayToBitmap(byte[] Data, int Width, int Height)
		{
			Bitmap bitmap = new Bitmap(Width, Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
			System.Drawing.Imaging.BitmapData data = bitmap.LockBits(new Rectangle(0, 0, Width, Height), System.Drawing.Imaging.ImageLockMode.WriteOnly, bitmap.PixelFormat);
			System.Runtime.InteropServices.Marshal.Copy(Data, 0, data.Scan0, data.Stride * data.Height);
			bitmap.UnlockBits(data);
			return bitmap;
		}
	}
}
