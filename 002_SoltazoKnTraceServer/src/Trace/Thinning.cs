using System;

namespace Soltazo.Kn.Trace.Server.Trace
{
	/// <summary>
	/// Shared neighbour offsets make this class not safe to use from several threads at once.
	/// </summary>
	class Thinning  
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
			if ((pIn[three] & pIn[five]) == 1 && (pIn[two] | pIn[six]) == 1 && ((pIn[three] & pIn[four] & pIn[seven] & pIn[eight]) == 0)
				|| (pIn[five] & pIn[seven]) == 1 && (pIn[four] | pIn[eight]) == 1 && ((pIn[two] & pIn[five] & pIn[three] & pIn[six]) == 0))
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
