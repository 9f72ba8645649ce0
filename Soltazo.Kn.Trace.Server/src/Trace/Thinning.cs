using System;
using System.Collections.Generic;
using Soltazo.Kn.Trace.Server.Trace.Interfaces;

namespace Soltazo.Kn.Trace.Server.Trace
{
	/// <summary>
	/// Shared neighbour offsets make this class not safe to use from several threads at once.
	/// </summary>
	[BitmapFilter("Thinning")]
	class Thinning : IBitmapFilter
	{
		static int one;
		static int two;
		static int three;
		static int four;
		static int five;
		static int six;
		static int seven;
		static int eight;

		
		public Thinning()
		{
		}

		public void Init(IDictionary<string, string> confValues)
		{
		}

		/// <summary>
		/// Thins pen lines (value 1) to one pixel: odd and even passes alternate, each clearing a pixel
		/// as soon as Check allows it, until two passes in a row clear nothing. The rows are laid into
		/// one buffer and copied back; the passes leave the outermost rows and columns as a margin, so
		/// every neighbour lies inside the buffer and a line running on into the next tile still
		/// reaches the tile's edge.
		/// </summary>
		public unsafe byte[][] Filter(byte[][] bitmap)
		{
			int height = bitmap.Length;
			int width = bitmap[0].Length;
			byte[] buffer = new byte[width * height];

			for (int y = 0; y < height; y++)
			{
				Array.Copy(bitmap[y], 0, buffer, y * width, width);
			}

			// neighbours clockwise, starting on the right
			one = 1;
			two = width + 1;
			three = width;
			four = width - 1;
			five = -1;
			six = -width - 1;
			seven = -width;
			eight = -width + 1;

			bool odd = true;
			int idlePasses = 0;

			fixed (byte* p = buffer)
			{
				while (idlePasses < 2)
				{
					int cleared = 0;
					for (int y = 1; y < height - 1; y++)
					{
						for (int i = y * width + 1; i < y * width + width - 1; i++)
						{
							if (p[i] == 1 && Check(p + i, odd))
							{
								p[i] = 0;
								cleared++;
							}
						}
					}

					idlePasses = cleared > 0 ? 0 : idlePasses + 1;
					odd = !odd;
				}
			}

			for (int y = 0; y < height; y++)
			{
				Array.Copy(buffer, y * width, bitmap[y], 0, width);
			}

			return bitmap;
		}

		/// <summary>
		/// Exchanges each offset with the one four steps round the ring, turning the neighbourhood
		/// 180 degrees.
		/// </summary>
		private static void Swap()
		{
			int temp = five;
			five = one;
			one = temp;
			temp = six;
			six = two;
			two = temp;
			temp = seven;
			seven = three;
			three = temp;
			temp = eight;
			eight = four;
			four = temp;
		}

		/// <summary>
		/// pIn points at the centre pixel; one to eight are offsets to its neighbours, so the
		/// neighbours must lie inside the buffer.
		/// </summary>
		private static unsafe bool Check(byte* pIn, bool odd)
		{
			int count = 0;
			int neigh = 0;


			// check the number of color changes in a clockwise direction
			count = count + Math.Abs(pIn[two] - pIn[one]);
			count = count + Math.Abs(pIn[three] - pIn[two]);
			count = count + Math.Abs(pIn[four] - pIn[three]);
			count = count + Math.Abs(pIn[five] - pIn[four]);
			count = count + Math.Abs(pIn[six] - pIn[five]);
			count = count + Math.Abs(pIn[seven] - pIn[six]);
			count = count + Math.Abs(pIn[eight] - pIn[seven]);
			count = count + Math.Abs(pIn[one] - pIn[eight]);

			switch (count)
			{
				case 0:
				case 2:
				case 4: neigh = pIn[one] + pIn[two] + pIn[three] + pIn[four] + pIn[five] + pIn[six] + pIn[seven] + pIn[eight];
					switch (neigh)
					{
						// A pixel with exactly one set neighbour is a line end and is never
						// removed.
						case 1: break;
						default:
							if (odd == true)
							{
								if (checkOdd(pIn))
								{
									if (count == 4)
									{
										if (checkFourOdd(pIn))
											return true;
										else
											return false;
									}
									else return true;
								}
								else return false;
							}
							else
							{
								if (checkEven(pIn) == true)
								{
									if (count == 4)
									{
										if (checkFourEven(pIn))
											return true;
										else
											return false;
									}
									else return true;
								}
								else return false;
							}
					}
					break;
				default: break;
			}

			return false;
		}

		private static unsafe bool checkFourEven(byte* pIn)
		{
			if ((pIn[three] & pIn[five]) == 1 && (pIn[two] | pIn[six]) == 1 && ((pIn[one] & pIn[four] & pIn[seven] & pIn[eight]) == 0)
				|| (pIn[five] & pIn[seven]) == 1 && (pIn[four] | pIn[eight]) == 1 && ((pIn[two] & pIn[one] & pIn[three] & pIn[six]) == 0))
				return true;
			else
				return false;
		}
		private static unsafe bool checkEven(byte* pIn)
		{
			if ((pIn[one] & pIn[five] & pIn[seven]) == 0 && (pIn[three] & pIn[five] & pIn[seven]) == 0)
				return true;

			else
				return false;
		}

		private static unsafe bool checkFourOdd(byte* pIn)
		{
			if ((pIn[one] & pIn[seven]) == 1 && (pIn[two] | pIn[six]) == 1 && ((pIn[three] & pIn[four] & pIn[five] & pIn[eight]) == 0)
				|| ((pIn[one] & pIn[three]) == 1 && (pIn[four] | pIn[eight]) == 1 && ((pIn[two] & pIn[five] & pIn[six] & pIn[seven]) == 0)))

				return true;

			else
				return false;
		}
		private static unsafe bool checkOdd(byte* pIn)
		{
			if ((pIn[one] & pIn[three] & pIn[five]) == 0 && (pIn[one] & pIn[three] & pIn[seven]) == 0)
				return true;
			else
				return false;
		}

	}
}
