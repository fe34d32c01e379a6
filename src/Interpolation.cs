/*
 * Resamples packed 3-byte-per-pixel images whose rows start every SourceStride bytes into new
 * arrays whose rows are padded to a multiple of 4 bytes. EnlargeBilinear and EnlargeBicubic walk
 * the target grid, stepping a 23-bit fixed-point source position per pixel and per row, and blend
 * the 2×2 source block around it. EnlargeBicubic also keeps per-row tangent tables filled by
 * UpdateBicubicTangents and evaluates curves through Hermite. ReduceSupersampling instead averages
 * every source pixel that a target pixel covers, weighting partly covered edge pixels in 64ths.
 * Pixels whose first byte is 255 and other two bytes are 0 are the key colour: they are left out
 * of every blend and written out where nothing visible remains.
 */
using System;

namespace Bve2Starter {
	internal static class Interpolation {
		/// <summary>
		/// Maps target pixel x to source position (x + 0.5) * SourceWidth / TargetWidth - 0.5, and
		/// rows likewise. It then blends the four source pixels around that position, with weights
		/// taken from the fractional part.
		/// </summary>
		internal static byte[] EnlargeBilinear(byte[] SourceData, int SourceWidth, int SourceHeight, int SourceStride, int TargetWidth, int TargetHeight) {
			// Pretransform
			if (SourceWidth == TargetWidth & SourceHeight == TargetHeight) {
				// Equal sizes return the input array itself, so the result keeps SourceStride
				// rather than the 4-byte-padded stride the other paths produce.
				return SourceData;
			} else {
				// Initialization
				int TargetStride = (3 * TargetWidth + 3) >> 2 << 2;
				// TargetStride rounds 3 * TargetWidth up to a multiple of 4: TargetWidth 5 gives
				// 15, and (15 + 3) >> 2 << 2 = 16. Padding bytes stay zero, since each row writes
				// only 3 * TargetWidth bytes starting at y * TargetStride.
				byte[] Pixels = new byte[TargetStride * TargetHeight];
				// Pixel coordinates
				double stx = (double)(SourceWidth - TargetWidth) / (2 * TargetWidth);
				// stx is the source position of the first target pixel centre, measured from the
				// first source pixel centre. For SourceWidth 2 and TargetWidth 4, stx = -2 / 8 =
				// -0.25, so sx = -1 and the fraction 0.75 goes into sxp; the negative index is
				// clamped to column 0 inside the loop.
				int sx = (int)Math.Floor(stx);
				// Fractions are held as integers out of 8388608 (2^23): 0.75 becomes 6291456, so
				// the blends below are integer multiplies followed by >> 23.
				int sxp = (int)Math.Round((stx - Math.Floor(stx)) * 8388608.0);
				double ddx = (double)SourceWidth / TargetWidth;
				// The per-pixel step is split into whole pixels ddx0 and a 23-bit fraction ddxp.
				// With the sizes above, ddx = 0.5, so ddx0 = 0 and ddxp = 4194304. The second
				// pixel then lands on 6291456 + 4194304, which carries to sx1 = 0 with fraction
				// 2097152 (0.25).
				int ddx0 = (int)Math.Floor(ddx);
				int ddxp = (int)Math.Round((ddx - Math.Floor(ddx)) * 8388608.0);
				// Rows use the same scheme, with sy the upper source row and syu the 23-bit
				// distance below it.
				double sty = (double)(SourceHeight - TargetHeight) / (2 * TargetHeight);
				int sy = (int)Math.Floor(sty);
				int syu = (int)Math.Round((sty - Math.Floor(sty)) * 8388608.0);
				double ddy = (double)SourceHeight / TargetHeight;
				int ddy0 = (int)Math.Floor(ddy);
				int ddyu = (int)Math.Round((ddy - Math.Floor(ddy)) * 8388608.0);
				// Loop for Y axis
				for (int y = 0; y < TargetHeight; y++) {
					// Initialization of Y axis
					int S0Y = SourceStride * (sy < 0 ? 0 : sy);
					// Both source rows are clamped into 0..SourceHeight-1, so at the top and
					// bottom edges the two rows can coincide and the vertical blend just repeats
					// that row.
					int S1Y = SourceStride * (sy >= SourceHeight - 1 ? SourceHeight - 1 : sy + 1);
					int Off = y * TargetStride;
					// Each target row restarts the horizontal walk from the same starting
					// position, so rounding in ddxp builds up across one row only.
					int sx1 = sx;
					int sx1p = sxp;
					// Loop for X axis
					for (int x = 0; x < TargetWidth; x++) {
						// Interpolation source coordinates
						int sx0 = sx1 < 0 ? 0 : sx1;
						// Columns are clamped the same way, while sx1 itself stays unclamped so
						// the stepping below keeps its true position.
						int sx2 = sx1 >= SourceWidth - 1 ? SourceWidth - 1 : sx1 + 1;
						// Source pixels
						int S0P = S0Y + 3 * sx0;
						// S0P and S1P are the left and right pixels of the upper row, S2P and S3P
						// those of the lower row; each is the byte offset of a pixel's first byte.
						int S1P = S0Y + 3 * sx2;
						int S2P = S1Y + 3 * sx0;
						int S3P = S1Y + 3 * sx2;
						// Select nearest pixel when no interpolation required
						int SP = syu < 4194304 ? sx1p < 4194304 ? S0P : S1P : sx1p < 4194304 ? S2P : S3P;
						// Nearest pixel is transparent
						if (SourceData[SP] == 255 & SourceData[SP + 1] == 0 & SourceData[SP + 2] == 0) {
							// SP picked the corner the position is nearest to, comparing each
							// fraction with half of 2^23 (4194304). When that corner is the key
							// colour the output is the key as well, so transparent areas keep
							// their outline as they grow instead of fading into neighbours.
							Pixels[Off] = 255;
							Pixels[Off + 1] = 0;
							Pixels[Off + 2] = 0;
						} else {
							// sx1pc and syup are the complementary weights; each pair sums to
							// 2^23. A blended channel is therefore at most 255 * 2^23 =
							// 2139095040, which fits in int, and >> 23 brings it back to 0..255.
							int sx1pc = 8388608 - sx1p;
							int syup = 8388608 - syu;
							// The cascade from here sorts out which corners are the key colour.
							// Only visible corners are blended, and a single missing corner is
							// replaced by the mean of two others so the full bilinear formula can
							// still run.
							if (SourceData[S0P] == 255 & SourceData[S0P + 1] == 0 & SourceData[S0P + 2] == 0) {
								if (SourceData[S1P] == 255 & SourceData[S1P + 1] == 0 & SourceData[S1P + 2] == 0) {
									if (SourceData[S2P] == 255 & SourceData[S2P + 1] == 0 & SourceData[S2P + 2] == 0) {
										if (SourceData[S3P] == 255 & SourceData[S3P + 1] == 0 & SourceData[S3P + 2] == 0) {
											Pixels[Off] = 255;
											Pixels[Off + 1] = 0;
											Pixels[Off + 2] = 0;
										} else {
											// Only the lower-right corner is visible, so its
											// colour is copied unchanged.
											Pixels[Off] = SourceData[S3P];
											Pixels[Off + 1] = SourceData[S3P + 1];
											Pixels[Off + 2] = SourceData[S3P + 2];
										}
									} else {
										if (SourceData[S3P] == 255 & SourceData[S3P + 1] == 0 & SourceData[S3P + 2] == 0) {
											Pixels[Off] = SourceData[S2P];
											Pixels[Off + 1] = SourceData[S2P + 1];
											Pixels[Off + 2] = SourceData[S2P + 2];
										} else {
											// Only the lower row is visible, so it is blended
											// horizontally using the x fraction alone.
											Pixels[Off] = (byte)((SourceData[S2P] * sx1pc + SourceData[S3P] * sx1p) >> 23);
											Pixels[Off + 1] = (byte)((SourceData[S2P + 1] * sx1pc + SourceData[S3P + 1] * sx1p) >> 23);
											Pixels[Off + 2] = (byte)((SourceData[S2P + 2] * sx1pc + SourceData[S3P + 2] * sx1p) >> 23);
										}
									}
								} else if (SourceData[S2P] == 255 & SourceData[S2P + 1] == 0 & SourceData[S2P + 2] == 0) {
									if (SourceData[S3P] == 255 & SourceData[S3P + 1] == 0 & SourceData[S3P + 2] == 0) {
										Pixels[Off] = SourceData[S1P];
										Pixels[Off + 1] = SourceData[S1P + 1];
										Pixels[Off + 2] = SourceData[S1P + 2];
									} else {
										// Only the right column is visible, so it is blended
										// vertically using the y fraction alone.
										Pixels[Off] = (byte)((SourceData[S1P] * syup + SourceData[S3P] * syu) >> 23);
										Pixels[Off + 1] = (byte)((SourceData[S1P + 1] * syup + SourceData[S3P + 1] * syu) >> 23);
										Pixels[Off + 2] = (byte)((SourceData[S1P + 2] * syup + SourceData[S3P + 2] * syu) >> 23);
									}
								} else if (SourceData[S3P] == 255 & SourceData[S3P + 1] == 0 & SourceData[S3P + 2] == 0) {
									// Only the diagonal S1P/S2P is visible. Shift binds looser
									// than + and -, so SzC = (2^23 + sx1p - syu) / 2 is S1P's
									// weight: an x fraction of 0.75 and a y fraction of 0.25 give
									// SzC = 0.75 of 2^23.
									int SzC = 8388608 + sx1p - syu >> 1;
									int Sz0C = 8388608 - SzC;
									Pixels[Off] = (byte)((SourceData[S2P] * Sz0C + SourceData[S1P] * SzC) >> 23);
									Pixels[Off + 1] = (byte)((SourceData[S2P + 1] * Sz0C + SourceData[S1P + 1] * SzC) >> 23);
									Pixels[Off + 2] = (byte)((SourceData[S2P + 2] * Sz0C + SourceData[S1P + 2] * SzC) >> 23);
								} else {
									for (int RC = 0; RC < 3; RC++) {
										int S1R = SourceData[S1P + RC];
										int S2R = SourceData[S2P + RC];
										int S3R = SourceData[S3P + RC];
										// The missing upper-left corner is replaced by the mean of
										// S1R and S2R. Since + binds tighter than >>, inputs 100
										// and 51 give 75.
										int S0SP = S1R + S2R >> 1;
										int S0SR = (S0SP * sx1pc + S1R * sx1p) >> 23;
										int S1SR = (S2R * sx1pc + S3R * sx1p) >> 23;
										int S0SRZ = (S0SR * syup + S1SR * syu) >> 23;
										Pixels[Off + RC] = (byte)S0SRZ;
									}
								}
							} else if (SourceData[S1P] == 255 & SourceData[S1P + 1] == 0 & SourceData[S1P + 2] == 0) {
								if (SourceData[S2P] == 255 & SourceData[S2P + 1] == 0 & SourceData[S2P + 2] == 0) {
									if (SourceData[S3P] == 255 & SourceData[S3P + 1] == 0 & SourceData[S3P + 2] == 0) {
										Pixels[Off] = SourceData[S0P];
										Pixels[Off + 1] = SourceData[S0P + 1];
										Pixels[Off + 2] = SourceData[S0P + 2];
									} else {
										// Diagonal S0P/S3P blend: S3P gets weight SzC = (sx1p +
										// syu) >> 1 and S0P gets the rest.
										int SzC = sx1p + syu >> 1;
										int Sz0C = 8388608 - SzC;
										Pixels[Off] = (byte)((SourceData[S0P] * Sz0C + SourceData[S3P] * SzC) >> 23);
										Pixels[Off + 1] = (byte)((SourceData[S0P + 1] * Sz0C + SourceData[S3P + 1] * SzC) >> 23);
										Pixels[Off + 2] = (byte)((SourceData[S0P + 2] * Sz0C + SourceData[S3P + 2] * SzC) >> 23);
									}
								} else if (SourceData[S3P] == 255 & SourceData[S3P + 1] == 0 & SourceData[S3P + 2] == 0) {
									// Only the left column is visible, so S0P and S2P are blended
									// vertically.
									Pixels[Off] = (byte)((SourceData[S0P] * syup + SourceData[S2P] * syu) >> 23);
									Pixels[Off + 1] = (byte)((SourceData[S0P + 1] * syup + SourceData[S2P + 1] * syu) >> 23);
									Pixels[Off + 2] = (byte)((SourceData[S0P + 2] * syup + SourceData[S2P + 2] * syu) >> 23);
								} else {
									for (int RC = 0; RC < 3; RC++) {
										int S0R = SourceData[S0P + RC];
										int S2R = SourceData[S2P + RC];
										int S3R = SourceData[S3P + RC];
										// The missing upper-right corner becomes the mean of S0R
										// and S3R before the full bilinear blend.
										int S1SPC = S0R + S3R >> 1;
										int S0SR = (S0R * sx1pc + S1SPC * sx1p) >> 23;
										int S1SR = (S2R * sx1pc + S3R * sx1p) >> 23;
										int S0SRZ = (S0SR * syup + S1SR * syu) >> 23;
										Pixels[Off + RC] = (byte)S0SRZ;
									}
								}
							} else if (SourceData[S2P] == 255 & SourceData[S2P + 1] == 0 & SourceData[S2P + 2] == 0) {
								if (SourceData[S3P] == 255 & SourceData[S3P + 1] == 0 & SourceData[S3P + 2] == 0) {
									// Only the upper row is visible, so S0P and S1P are blended
									// horizontally.
									Pixels[Off] = (byte)((SourceData[S0P] * sx1pc + SourceData[S1P] * sx1p) >> 23);
									Pixels[Off + 1] = (byte)((SourceData[S0P + 1] * sx1pc + SourceData[S1P + 1] * sx1p) >> 23);
									Pixels[Off + 2] = (byte)((SourceData[S0P + 2] * sx1pc + SourceData[S1P + 2] * sx1p) >> 23);
								} else {
									for (int RC = 0; RC < 3; RC++) {
										int S0R = SourceData[S0P + RC];
										int S1R = SourceData[S1P + RC];
										int S3R = SourceData[S3P + RC];
										// The missing lower-left corner becomes the mean of S0R
										// and S3R.
										int S2SP = S0R + S3R >> 1;
										int S0SR = (S0R * sx1pc + S1R * sx1p) >> 23;
										int S1SR = (S2SP * sx1pc + S3R * sx1p) >> 23;
										int S0SRZ = (S0SR * syup + S1SR * syu) >> 23;
										Pixels[Off + RC] = (byte)S0SRZ;
									}
								}
							} else if (SourceData[S3P] == 255 & SourceData[S3P + 1] == 0 & SourceData[S3P + 2] == 0) {
								for (int RC = 0; RC < 3; RC++) {
									int S0R = SourceData[S0P + RC];
									int S1R = SourceData[S1P + RC];
									int S2R = SourceData[S2P + RC];
									// The missing lower-right corner becomes the mean of S1R and
									// S2R.
									int S3SP = S1R + S2R >> 1;
									int S0SR = (S0R * sx1pc + S1R * sx1p) >> 23;
									int S1SR = (S2R * sx1pc + S3SP * sx1p) >> 23;
									int S0SRZ = (S0SR * syup + S1SR * syu) >> 23;
									Pixels[Off + RC] = (byte)S0SRZ;
								}
							} else {
								for (int RC = 0; RC < 3; RC++) {
									int S0R = SourceData[S0P + RC];
									int S1R = SourceData[S1P + RC];
									int S2R = SourceData[S2P + RC];
									int S3R = SourceData[S3P + RC];
									// All four corners are visible: each row is blended
									// horizontally, then the two results vertically. Corners 0,
									// 100, 0, 100 at an x fraction of 0.25 give 25 in both rows
									// and 25 out.
									int S0SR = (S0R * sx1pc + S1R * sx1p) >> 23;
									int S1SR = (S2R * sx1pc + S3R * sx1p) >> 23;
									int S0SRZ = (S0SR * syup + S1SR * syu) >> 23;
									Pixels[Off + RC] = (byte)S0SRZ;
								}
							}
						}
						sx1 += ddx0;
						// Advances the source position by one target pixel. A fraction that
						// reaches 2^23 carries one whole pixel into sx1, which keeps sx1p within
						// 0..2^23-1.
						sx1p += ddxp;
						// Overflow upward adjustment for interpolation source fraction
						if (sx1p >= 8388608) {
							sx1++;
							sx1p -= 8388608;
						}
						Off += 3;
					}
					// Interpolation source coordinates
					sy += ddy0;
					// After each target row, the rows advance the same way, carrying the 23-bit
					// fraction into sy.
					syu += ddyu;
					// Overflow upward adjustment for interpolation source fraction
					if (syu >= 8388608) {
						sy++;
						syu -= 8388608;
					}
				}
				// Return
				return Pixels;
			}
		}

		/// <summary>
		/// Uses the same coordinate walk and key-colour handling as EnlargeBilinear. Where enough
		/// corners are visible, each channel follows a cubic Hermite curve: first along x in the
		/// upper and lower rows, then along y between those two results, using tangents cached per
		/// source row. A new padded array is returned even for equal sizes.
		/// </summary>
		internal static byte[] EnlargeBicubic(byte[] SourceData, int SourceWidth, int SourceHeight, int SourceStride, int TargetWidth, int TargetHeight) {
			// Initialization
			int TargetStride = (3 * TargetWidth + 3) >> 2 << 2;
			byte[] Pixels = new byte[TargetStride * TargetHeight];
			// Pixel coordinates
			double stx = (double)(SourceWidth - TargetWidth) / (2 * TargetWidth);
			// stx, ddx and their fixed-point parts are worked out exactly as in EnlargeBilinear,
			// so both methods sample the same source positions.
			int sx = (int)Math.Floor(stx);
			int sxp = (int)Math.Round((stx - Math.Floor(stx)) * 8388608.0);
			double ddx = (double)SourceWidth / TargetWidth;
			int ddx0 = (int)Math.Floor(ddx);
			int ddxp = (int)Math.Round((ddx - Math.Floor(ddx)) * 8388608.0);
			double sty = (double)(SourceHeight - TargetHeight) / (2 * TargetHeight);
			int sy = (int)Math.Floor(sty);
			int syu = (int)Math.Round((sty - Math.Floor(sty)) * 8388608.0);
			double ddy = (double)SourceHeight / TargetHeight;
			int ddy0 = (int)Math.Floor(ddy);
			int ddyu = (int)Math.Round((ddy - Math.Floor(ddy)) * 8388608.0);
			// Tangents
			int[] MX0 = new int[3 * SourceWidth];
			// The tangent tables hold three ints per source pixel: MX0/MY0 belong to the upper
			// source row Y0 and MX1/MY1 to the lower row Y1. Tangents can be negative, hence int
			// rather than byte.
			int[] MY0 = new int[3 * SourceWidth];
			int[] MX1 = new int[3 * SourceWidth];
			int[] MY1 = new int[3 * SourceWidth];
			// S0Y0 and S1Y0 record the byte offsets of the rows whose tangents are in the tables.
			// The value -1 matches no row, so both tables are filled on the first target row.
			int S0Y0 = -1;
			int S1Y0 = -1;
			// Loop for Y axis
			for (int y = 0; y < TargetHeight; y++) {
				// Initialization of Y axis
				int Y0 = sy < 0 ? 0 : sy;
				int Y1 = sy >= SourceHeight - 1 ? SourceHeight - 1 : sy + 1;
				int S0Y = SourceStride * Y0;
				int S1Y = SourceStride * Y1;
				// Tangents are rebuilt only when the source row changes, since during enlargement
				// several target rows can share one source row.
				if (S0Y != S0Y0) {
					if (S0Y == S1Y0) {
						// When the new upper row is the previous lower row, the arrays are swapped
						// so its tangents are reused. The lower tables then hold the old upper row,
						// which S1Y0 records, so they are refilled below for the new lower row.
						int[] TX = MX0;
						int[] TY = MY0;
						MX0 = MX1;
						MY0 = MY1;
						MX1 = TX;
						MY1 = TY;
						S1Y0 = S0Y0;
					} else {
						UpdateBicubicTangents(SourceData, SourceWidth, SourceHeight, SourceStride, Y0, S0Y, MX0, MY0);
					}
					S0Y0 = S0Y;
				}
				if (S1Y != S1Y0) {
					// The lower row's tables are refilled whenever its offset differs from the
					// cached one.
					UpdateBicubicTangents(SourceData, SourceWidth, SourceHeight, SourceStride, Y1, S1Y, MX1, MY1);
					S1Y0 = S1Y;
				}
				S0Y0 = S0Y;
				S1Y0 = S1Y;
				int Off = y * TargetStride;
				int sx1 = sx;
				int sx1p = sxp;
				// Loop for X axis
				for (int x = 0; x < TargetWidth; x++) {
					// Interpolation source coordinates
					int sx0 = sx1 < 0 ? 0 : sx1;
					int sx2 = sx1 >= SourceWidth - 1 ? SourceWidth - 1 : sx1 + 1;
					// Source pixels
					int S0P = S0Y + 3 * sx0;
					int S1P = S0Y + 3 * sx2;
					int S2P = S1Y + 3 * sx0;
					int S3P = S1Y + 3 * sx2;
					// Select nearest pixel when no interpolation required
					int SP = syu < 4194304 ? sx1p < 4194304 ? S0P : S1P : sx1p < 4194304 ? S2P : S3P;
					// Nearest pixel is transparent
					if (SourceData[SP] == 255 & SourceData[SP + 1] == 0 & SourceData[SP + 2] == 0) {
						// Same nearest-corner test as EnlargeBilinear: a key-coloured nearest
						// corner produces the key colour.
						Pixels[Off] = 255;
						Pixels[Off + 1] = 0;
						Pixels[Off + 2] = 0;
					} else {
						// SuC and SvC are the complementary x and y weights; each pair sums to
						// 2^23.
						int SuC = 8388608 - sx1p;
						int SvC = 8388608 - syu;
						if (SourceData[S0P] == 255 & SourceData[S0P + 1] == 0 & SourceData[S0P + 2] == 0) {
							if (SourceData[S1P] == 255 & SourceData[S1P + 1] == 0 & SourceData[S1P + 2] == 0) {
								if (SourceData[S2P] == 255 & SourceData[S2P + 1] == 0 & SourceData[S2P + 2] == 0) {
									if (SourceData[S3P] == 255 & SourceData[S3P + 1] == 0 & SourceData[S3P + 2] == 0) {
										Pixels[Off] = 255;
										Pixels[Off + 1] = 0;
										Pixels[Off + 2] = 0;
									} else {
										Pixels[Off] = SourceData[S3P];
										Pixels[Off + 1] = SourceData[S3P + 1];
										Pixels[Off + 2] = SourceData[S3P + 2];
									}
								} else {
									if (SourceData[S3P] == 255 & SourceData[S3P + 1] == 0 & SourceData[S3P + 2] == 0) {
										Pixels[Off] = SourceData[S2P];
										Pixels[Off + 1] = SourceData[S2P + 1];
										Pixels[Off + 2] = SourceData[S2P + 2];
									} else {
										// With only one or two corners visible, no curve is
										// fitted; the method uses the same linear blends or copies
										// as EnlargeBilinear.
										Pixels[Off] = (byte)((SourceData[S2P] * SuC + SourceData[S3P] * sx1p) >> 23);
										Pixels[Off + 1] = (byte)((SourceData[S2P + 1] * SuC + SourceData[S3P + 1] * sx1p) >> 23);
										Pixels[Off + 2] = (byte)((SourceData[S2P + 2] * SuC + SourceData[S3P + 2] * sx1p) >> 23);
									}
								}
							} else if (SourceData[S2P] == 255 & SourceData[S2P + 1] == 0 & SourceData[S2P + 2] == 0) {
								if (SourceData[S3P] == 255 & SourceData[S3P + 1] == 0 & SourceData[S3P + 2] == 0) {
									Pixels[Off] = SourceData[S1P];
									Pixels[Off + 1] = SourceData[S1P + 1];
									Pixels[Off + 2] = SourceData[S1P + 2];
								} else {
									Pixels[Off] = (byte)((SourceData[S1P] * SvC + SourceData[S3P] * syu) >> 23);
									Pixels[Off + 1] = (byte)((SourceData[S1P + 1] * SvC + SourceData[S3P + 1] * syu) >> 23);
									Pixels[Off + 2] = (byte)((SourceData[S1P + 2] * SvC + SourceData[S3P + 2] * syu) >> 23);
								}
							} else if (SourceData[S3P] == 255 & SourceData[S3P + 1] == 0 & SourceData[S3P + 2] == 0) {
								int SzC = 8388608 + sx1p - syu >> 1;
								int Sz0C = 8388608 - SzC;
								Pixels[Off] = (byte)((SourceData[S2P] * Sz0C + SourceData[S1P] * SzC) >> 23);
								Pixels[Off + 1] = (byte)((SourceData[S2P + 1] * Sz0C + SourceData[S1P + 1] * SzC) >> 23);
								Pixels[Off + 2] = (byte)((SourceData[S2P + 2] * Sz0C + SourceData[S1P + 2] * SzC) >> 23);
							} else {
								for (int RC = 0; RC < 3; RC++) {
									int S1R = SourceData[S1P + RC];
									int S2R = SourceData[S2P + RC];
									int S3R = SourceData[S3P + RC];
									// The missing upper-left corner is built from the mean of S1R
									// and S2R. Its horizontal and vertical tangents are the
									// differences to those two neighbours.
									int S0R = S1R + S2R >> 1;
									int S0MX = S1R - S0R;
									int S0MY = S2R - S0R;
									// Hermite takes t in 64ths: (sx1p + 65536) >> 17 rounds the
									// 23-bit fraction to 0..64, so a fraction of 4194304 (one
									// half) gives 32.
									int S0P0 = Hermite(S0R, S0MX, S1R, MX0[3 * sx2 + RC], sx1p + 65536 >> 17);
									// The lower row uses the cached horizontal tangents at indices
									// 3 * sx0 + RC and 3 * sx2 + RC of MX1.
									int S1P0 = Hermite(S2R, MX1[3 * sx0 + RC], S3R, MX1[3 * sx2 + RC], sx1p + 65536 >> 17);
									// Vertical tangents at the sample position are interpolated
									// linearly along x between the two columns. Table values stay
									// within -255..255, so the products fit in int before the >>
									// 23.
									int S0Q0 = S0MY * SuC + MY0[3 * sx2 + RC] * sx1p >> 23;
									int S1Q0 = MY1[3 * sx0 + RC] * SuC + MY1[3 * sx2 + RC] * sx1p >> 23;
									// The last Hermite runs down the column between the two row
									// results, with t taken from the y fraction.
									int S0SPZ = Hermite(S0P0, S0Q0, S1P0, S1Q0, syu + 65536 >> 17);
									// Hermite curves can overshoot their end values near sharp
									// edges, so the result is clamped to 0..255 before the byte
									// cast.
									if (S0SPZ < 0) {
										Pixels[Off + RC] = 0;
									} else {
										Pixels[Off + RC] = S0SPZ > 255 ? (byte)255 : (byte)S0SPZ;
									}
								}
							}
						} else if (SourceData[S1P] == 255 & SourceData[S1P + 1] == 0 & SourceData[S1P + 2] == 0) {
							if (SourceData[S2P] == 255 & SourceData[S2P + 1] == 0 & SourceData[S2P + 2] == 0) {
								if (SourceData[S3P] == 255 & SourceData[S3P + 1] == 0 & SourceData[S3P + 2] == 0) {
									Pixels[Off] = SourceData[S0P];
									Pixels[Off + 1] = SourceData[S0P + 1];
									Pixels[Off + 2] = SourceData[S0P + 2];
								} else {
									int SzC = sx1p + syu >> 1;
									int Sz0C = 8388608 - SzC;
									Pixels[Off] = (byte)((SourceData[S0P] * Sz0C + SourceData[S3P] * SzC) >> 23);
									Pixels[Off + 1] = (byte)((SourceData[S0P + 1] * Sz0C + SourceData[S3P + 1] * SzC) >> 23);
									Pixels[Off + 2] = (byte)((SourceData[S0P + 2] * Sz0C + SourceData[S3P + 2] * SzC) >> 23);
								}
							} else if (SourceData[S3P] == 255 & SourceData[S3P + 1] == 0 & SourceData[S3P + 2] == 0) {
								Pixels[Off] = (byte)((SourceData[S0P] * SvC + SourceData[S2P] * syu) >> 23);
								Pixels[Off + 1] = (byte)((SourceData[S0P + 1] * SvC + SourceData[S2P + 1] * syu) >> 23);
								Pixels[Off + 2] = (byte)((SourceData[S0P + 2] * SvC + SourceData[S2P + 2] * syu) >> 23);
							} else {
								for (int RC = 0; RC < 3; RC++) {
									int S0R = SourceData[S0P + RC];
									int S2R = SourceData[S2P + RC];
									int S3R = SourceData[S3P + RC];
									// The missing upper-right corner becomes the mean of S0R and
									// S3R. Its tangents are the difference from S0R along x and
									// the difference to S3R along y.
									int S1R = S0R + S3R >> 1;
									int S1MX = S1R - S0R;
									int S1MY = S3R - S1R;
									int S0P0 = Hermite(S0R, MX0[3 * sx0 + RC], S1R, S1MX, sx1p + 65536 >> 17);
									int S1P0 = Hermite(S2R, MX1[3 * sx0 + RC], S3R, MX1[3 * sx2 + RC], sx1p + 65536 >> 17);
									int S0Q0 = MY0[3 * sx0 + RC] * SuC + S1MY * sx1p >> 23;
									int S1Q0 = MY1[3 * sx0 + RC] * SuC + MY1[3 * sx2 + RC] * sx1p >> 23;
									int S0SPZ = Hermite(S0P0, S0Q0, S1P0, S1Q0, syu + 65536 >> 17);
									if (S0SPZ < 0) {
										Pixels[Off + RC] = 0;
									} else {
										Pixels[Off + RC] = S0SPZ > 255 ? (byte)255 : (byte)S0SPZ;
									}
								}
							}
						} else if (SourceData[S2P] == 255 & SourceData[S2P + 1] == 0 & SourceData[S2P + 2] == 0) {
							if (SourceData[S3P] == 255 & SourceData[S3P + 1] == 0 & SourceData[S3P + 2] == 0) {
								Pixels[Off] = (byte)((SourceData[S0P] * SuC + SourceData[S1P] * sx1p) >> 23);
								Pixels[Off + 1] = (byte)((SourceData[S0P + 1] * SuC + SourceData[S1P + 1] * sx1p) >> 23);
								Pixels[Off + 2] = (byte)((SourceData[S0P + 2] * SuC + SourceData[S1P + 2] * sx1p) >> 23);
							} else {
								for (int RC = 0; RC < 3; RC++) {
									int S0R = SourceData[S0P + RC];
									int S1R = SourceData[S1P + RC];
									int S3R = SourceData[S3P + RC];
									// The missing lower-left corner becomes the mean of S0R and
									// S3R. Its tangents are the difference to S3R along x and the
									// difference from S0R along y.
									int S2R = S0R + S3R >> 1;
									int S2MX = S3R - S2R;
									int S2MY = S2R - S0R;
									int S0P0 = Hermite(S0R, MX0[3 * sx0 + RC], S1R, MX0[3 * sx2 + RC], sx1p + 65536 >> 17);
									int S1P0 = Hermite(S2R, S2MX, S3R, MX1[3 * sx2 + RC], sx1p + 65536 >> 17);
									int S0Q0 = MY0[3 * sx0 + RC] * SuC + MY0[3 * sx2 + RC] * sx1p >> 23;
									int S1Q0 = S2MY * SuC + MY1[3 * sx2 + RC] * sx1p >> 23;
									int S0SPZ = Hermite(S0P0, S0Q0, S1P0, S1Q0, syu + 65536 >> 17);
									if (S0SPZ < 0) {
										Pixels[Off + RC] = 0;
									} else {
										Pixels[Off + RC] = S0SPZ > 255 ? (byte)255 : (byte)S0SPZ;
									}
								}
							}
						} else if (SourceData[S3P] == 255 & SourceData[S3P + 1] == 0 & SourceData[S3P + 2] == 0) {
							for (int RC = 0; RC < 3; RC++) {
								int S0R = SourceData[S0P + RC];
								int S1R = SourceData[S1P + RC];
								int S2R = SourceData[S2P + RC];
								// The missing lower-right corner becomes the mean of S1R and S2R.
								// Its tangents are the differences from S2R along x and from S1R
								// along y.
								int S3R = S1R + S2R >> 1;
								int S3MX = S3R - S2R;
								int S3MY = S3R - S1R;
								int S0P0 = Hermite(S0R, MX0[3 * sx0 + RC], S1R, MX0[3 * sx2 + RC], sx1p + 65536 >> 17);
								int S1P0 = Hermite(S2R, MX1[3 * sx0 + RC], S3R, S3MX, sx1p + 65536 >> 17);
								int S0Q0 = MY0[3 * sx0 + RC] * SuC + MY0[3 * sx2 + RC] * sx1p >> 23;
								int S1Q0 = MY1[3 * sx0 + RC] * SuC + S3MY * sx1p >> 23;
								int S0SPZ = Hermite(S0P0, S0Q0, S1P0, S1Q0, syu + 65536 >> 17);
								if (S0SPZ < 0) {
									Pixels[Off + RC] = 0;
								} else {
									Pixels[Off + RC] = S0SPZ > 255 ? (byte)255 : (byte)S0SPZ;
								}
							}
						} else {
							for (int RC = 0; RC < 3; RC++) {
								int S0R = SourceData[S0P + RC];
								int S1R = SourceData[S1P + RC];
								int S2R = SourceData[S2P + RC];
								int S3R = SourceData[S3P + RC];
								// All corners are visible, so every tangent comes from the cached
								// tables.
								int S0P0 = Hermite(S0R, MX0[3 * sx0 + RC], S1R, MX0[3 * sx2 + RC], sx1p + 65536 >> 17);
								int S1P0 = Hermite(S2R, MX1[3 * sx0 + RC], S3R, MX1[3 * sx2 + RC], sx1p + 65536 >> 17);
								int S0Q0 = MY0[3 * sx0 + RC] * SuC + MY0[3 * sx2 + RC] * sx1p >> 23;
								int S1Q0 = MY1[3 * sx0 + RC] * SuC + MY1[3 * sx2 + RC] * sx1p >> 23;
								int S0SPZ = Hermite(S0P0, S0Q0, S1P0, S1Q0, syu + 65536 >> 17);
								if (S0SPZ < 0) {
									Pixels[Off + RC] = 0;
								} else {
									Pixels[Off + RC] = S0SPZ > 255 ? (byte)255 : (byte)S0SPZ;
								}
							}
						}
					}
					// Interpolation source coordinates
					sx1 += ddx0;
					// Horizontal stepping with carry, as in EnlargeBilinear.
					sx1p += ddxp;
					// Overflow upward adjustment for interpolation source fraction
					if (sx1p >= 8388608) {
						sx1++;
						sx1p -= 8388608;
					}
					Off += 3;
				}
				// Interpolation source coordinates
				sy += ddy0;
				syu += ddyu;
				// Overflow upward adjustment for interpolation source fraction
				if (syu >= 8388608) {
					sy++;
					syu -= 8388608;
				}
			}
			// Return
			return Pixels;
		}

		/// <summary>
		/// Fills mx with horizontal and my with vertical tangents, three ints per pixel, for source
		/// row Y whose first byte is at y0. Each tangent is a colour difference per source pixel,
		/// computed so that key-coloured neighbours never take part.
		/// </summary>
		private static void UpdateBicubicTangents(byte[] SourceData, int SourceWidth, int SourceHeight, int SourceStride, int Y, int y0, int[] mx, int[] my) {
			int Offset = y0;
			// The pixel left of column 0 counts as transparent, so the first pixel uses a
			// one-sided difference to its right neighbour.
			bool PreviousTransparent = true;
			bool CurrentTransparent = SourceData[Offset] == 255 & SourceData[Offset + 1] == 0 & SourceData[Offset + 2] == 0;
			bool NextTransparent = SourceData[Offset + 3] == 255 & SourceData[Offset + 4] == 0 & SourceData[Offset + 5] == 0;
			int Index = 0;
			for (int x = 0; x < SourceWidth; x++) {
				// | binds looser than &, so the tangent is zero when the pixel itself is the key
				// colour or when both of its neighbours are. A lone visible pixel is therefore
				// flat.
				if (CurrentTransparent | PreviousTransparent & NextTransparent) {
					mx[Index] = 0;
					mx[Index + 1] = 0;
					mx[Index + 2] = 0;
				} else if (PreviousTransparent) {
					// The left neighbour is missing, so the tangent is the forward difference to
					// the right pixel: 40 then 70 gives 30.
					mx[Index] = SourceData[Offset + 3] - SourceData[Offset];
					mx[Index + 1] = SourceData[Offset + 4] - SourceData[Offset + 1];
					mx[Index + 2] = SourceData[Offset + 5] - SourceData[Offset + 2];
				} else if (NextTransparent) {
					// The right neighbour is missing, so the tangent is the backward difference
					// from the left pixel.
					mx[Index] = SourceData[Offset] - SourceData[Offset - 3];
					mx[Index + 1] = SourceData[Offset + 1] - SourceData[Offset - 2];
					mx[Index + 2] = SourceData[Offset + 2] - SourceData[Offset - 1];
				} else {
					// Both neighbours are visible, so the tangent is half the central difference,
					// (right - left) >> 1. The shift is arithmetic: 10 - 3 gives 3, while 3 - 10
					// gives -4.
					mx[Index] = SourceData[Offset + 3] - SourceData[Offset - 3] >> 1;
					mx[Index + 1] = SourceData[Offset + 4] - SourceData[Offset - 2] >> 1;
					mx[Index + 2] = SourceData[Offset + 5] - SourceData[Offset - 1] >> 1;
				}
				Offset += 3;
				Index += 3;
				// The three flags slide one pixel to the right, so each pixel's key test runs only
				// once.
				PreviousTransparent = CurrentTransparent;
				CurrentTransparent = NextTransparent;
				// Looks ahead to pixel x + 2. Once x reaches SourceWidth - 2 that pixel lies past
				// the row end, so it counts as transparent and its bytes are not read.
				NextTransparent = x >= SourceWidth - 2 || SourceData[Offset + 3] == 255 & SourceData[Offset + 4] == 0 & SourceData[Offset + 5] == 0;
			}
			// Rows above the top and below the bottom count as transparent. Because ||
			// short-circuits, OffsetAbove and OffsetBelow are not read in those cases.
			bool IsTop = Y == 0;
			bool IsBottom = Y == SourceHeight - 1;
			Offset = y0;
			int OffsetAbove = y0 - SourceStride;
			int OffsetBelow = y0 + SourceStride;
			Index = 0;
			for (int x = 0; x < SourceWidth; x++) {
				bool AboveTransparent = IsTop || SourceData[OffsetAbove] == 255 & SourceData[OffsetAbove + 1] == 0 & SourceData[OffsetAbove + 2] == 0;
				bool CenterTransparent = SourceData[Offset] == 255 & SourceData[Offset + 1] == 0 & SourceData[Offset + 2] == 0;
				bool BelowTransparent = IsBottom || SourceData[OffsetBelow] == 255 & SourceData[OffsetBelow + 1] == 0 & SourceData[OffsetBelow + 2] == 0;
				// Vertical tangents follow the same rules as the horizontal ones, using the pixels
				// directly above and below.
				if (CenterTransparent | AboveTransparent & BelowTransparent) {
					my[Index] = 0;
					my[Index + 1] = 0;
					my[Index + 2] = 0;
				} else if (AboveTransparent) {
					my[Index] = SourceData[OffsetBelow] - SourceData[Offset];
					my[Index + 1] = SourceData[OffsetBelow + 1] - SourceData[Offset + 1];
					my[Index + 2] = SourceData[OffsetBelow + 2] - SourceData[Offset + 2];
				} else if (BelowTransparent) {
					my[Index] = SourceData[Offset] - SourceData[OffsetAbove];
					my[Index + 1] = SourceData[Offset + 1] - SourceData[OffsetAbove + 1];
					my[Index + 2] = SourceData[Offset + 2] - SourceData[OffsetAbove + 2];
				} else {
					// The central case again halves the difference with an arithmetic shift.
					my[Index] = SourceData[OffsetBelow] - SourceData[OffsetAbove] >> 1;
					my[Index + 1] = SourceData[OffsetBelow + 1] - SourceData[OffsetAbove + 1] >> 1;
					my[Index + 2] = SourceData[OffsetBelow + 2] - SourceData[OffsetAbove + 2] >> 1;
				}
				OffsetAbove += 3;
				Offset += 3;
				OffsetBelow += 3;
				Index += 3;
			}
		}

		/// <summary>
		/// Evaluates the cubic Hermite curve p0 + m0 t + (3p1 - 3p0 - 2m0 - m1) t² + (2p0 - 2p1 +
		/// m0 + m1) t³ in integers. t is given in 64ths (0..64), and m0 and m1 are differences per
		/// whole unit of t.
		/// </summary>
		private static int Hermite(int p0, int m0, int p1, int m1, int t) {
			int tt = t * t;
			int ttt = t * tt;
			// Every term is scaled to 2^18. Since t counts 2^6, t * m0 is shifted by 12; tt counts
			// 2^12 and is shifted by 6; ttt already counts 2^18; p0 is shifted by 18.
			int v = (t * m0 << 12) + (p0 << 18) + ttt * (2 * p0 - 2 * p1 + m0 + m1) + (tt * (3 * p1 - 3 * p0 - 2 * m0 - m1) << 6);
			// Adds half of 2^18 before shifting, which rounds to the nearest value. With p0 = 0,
			// p1 = 64, both tangents 0 and t = 32: v = -4194304 + 12582912 = 8388608, which gives
			// 32, the midpoint.
			return v + 131072 >> 18;
		}

		/// <summary>
		/// Each target pixel covers a span of SourceWidth / TargetWidth columns and SourceHeight /
		/// TargetHeight rows. The method averages all visible pixels in that span, weighting whole
		/// pixels by 64 and the partly covered first and last ones by their covered part, in 64ths.
		/// </summary>
		internal static byte[] ReduceSupersampling(byte[] SourceData, int SourceWidth, int SourceHeight, int SourceStride, int TargetWidth, int TargetHeight) {
			// Initialization
			int TargetStride = (3 * TargetWidth + 3) >> 2 << 2;
			// Span sizes are split into a whole part and a fraction held out of 1073741824 (2^30).
			int kx0 = SourceWidth / TargetWidth;
			double kX = (double)SourceWidth / TargetWidth;
			int dkx = (int)Math.Round((kX - Math.Floor(kX)) * 1073741824.0);
			int sy = 0;
			int syu = 0;
			int ky0 = SourceHeight / TargetHeight;
			double kY = (double)SourceHeight / TargetHeight;
			int dky = (int)Math.Round((kY - Math.Floor(kY)) * 1073741824.0);
			// sy with syu marks the row where the current vertical span starts, and ky with kyu
			// the row where it ends.
			int ky = sy + ky0;
			int kyu = syu + dky;
			// Conversion
			if (kyu > 1073741824) {
				kyu -= 1073741824;
				sy++;
			}
			byte[] Pixels = new byte[TargetStride * TargetHeight];
			// Off0 runs through the output without being reset per row. Off1 is the number of
			// padding bytes it skips after each row.
			int Off0 = 0;
			int Off1 = TargetStride - 3 * TargetWidth;
			// Loop for Y axis
			for (int y = 0; y < TargetHeight; y++) {
				// Interpolation initialization of X axis
				int kx = 0;
				// Every target row restarts the column spans at source column 0.
				int kxu = 0;
				// Interpolation source end of X axis
				int ksx = kx + kx0;
				int ksxu = kxu + dkx;
				// Conversion
				if (ksxu > 1073741824) {
					ksxu -= 1073741824;
					kx++;
				}
				// Interpolation rates
				int kyuo = kyu >> 24;
				// Edge weights are in 64ths: the end fraction >> 24 is the covered part of the
				// last row, and 64 minus the start fraction >> 24 is the covered part of the first
				// row.
				int kyuoc = 64 - (syu >> 24);
				// Loop for X axis
				for (int x = 0; x < TargetWidth; x++) {
					// Interpolation rates
					int kxuo = ksxu >> 24;
					// Columns work the same way. For SourceWidth 3 and TargetWidth 2 the span is
					// 1.5: target column 0 covers column 0 at 64 and column 1 at 32, and target
					// column 1 covers column 1 at 32 and column 2 at 64.
					int kxuoc = 64 - (kxu >> 24);
					// Interpolation sum buffers
					int sb = 0;
					int sg = 0;
					int sr = 0;
					// The sums collect weighted channel totals, and sk the total weight, of
					// visible pixels only.
					int sk = 0;
					// Interpolation source
					for (int py = sy; py <= ky; py++) {
						// Rows and columns past the image edge are skipped; they are reached when
						// a span ends exactly on the last pixel.
						if (py < SourceHeight) {
							// Interpolation rate calculation
							int kc = py == sy ? kyuoc : py == ky ? kyuo : 64;
							// Interpolation source
							for (int px = kx; px <= ksx; px++) {
								if (px < SourceWidth) {
									int Off = py * SourceStride + 3 * px;
									int b = SourceData[Off];
									int g = SourceData[Off + 1];
									int r = SourceData[Off + 2];
									// Key-coloured pixels add neither colour nor weight, so they
									// never tint the average.
									if (b != 255 | g != 0 | r != 0) {
										int kr = px == kx ? kxuoc : px == ksx ? kxuo : 64;
										// kz is at most 64 * 64 = 4096, for a fully covered pixel.
										int kz = kr * kc;
										sb += b * kz;
										sg += g * kz;
										sr += r * kz;
										sk += kz;
									}
								}
							}
						}
					}
					// Weighted average
					if (sk > 0) {
						// Integer division truncates: a total of 1000 over a weight of 64 gives
						// 15.
						Pixels[Off0] = (byte)(sb / sk);
						Pixels[Off0 + 1] = (byte)(sg / sk);
						Pixels[Off0 + 2] = (byte)(sr / sk);
					} else {
						// The span holds no visible pixel with nonzero weight, so the target pixel
						// gets the key colour.
						Pixels[Off0] = 255;
						Pixels[Off0 + 1] = 0;
						Pixels[Off0 + 2] = 0;
					}
					// Interpolation source coordinates
					kx = ksx;
					// The end of this span becomes the start of the next, so a boundary pixel is
					// split between neighbouring target pixels by its fraction.
					kxu = ksxu;
					// Interpolation source coordinates
					ksx += kx0;
					ksxu += dkx;
					// Conversion
					if (ksxu >= 1073741824) {
						// A carried 2^30 fraction moves the span end one whole pixel.
						ksxu -= 1073741824;
						ksx++;
					}
					Off0 += 3;
				}
				// Row padding
				Off0 += Off1;
				// Interpolation source coordinates
				sy = ky;
				// After each row the vertical span moves down the same way, with the old end
				// becoming the new start.
				syu = kyu;
				// Interpolation source coordinates
				ky += ky0;
				kyu += dky;
				// Conversion
				if (kyu >= 1073741824) {
					kyu -= 1073741824;
					ky++;
				}
			}
			// Return
			return Pixels;
		}
	}
}
