/*
 * Integer helpers for clamping a value to a range, rounding up to a multiple, and dividing with
 * truncating, upward or nearest rounding, overloaded for signed and unsigned widths.
 */
using System;

namespace PELBEVAN.Utilities.MathHelper
{
	public static class MathExtentions
	{
		/// <summary>
		/// 値を指定した範囲内に収める。
		/// </summary>
		public static T RoundRange<T>(this T value, T minValue, T maxValue)
			where T : IComparable
		{
			// The lower bound is tested first, so if minValue exceeds maxValue, any value below
			// minValue returns minValue. For example, 15 in [0, 10] gives 10, and -3 gives 0.
			if (0 > value.CompareTo(minValue))
			{
				return minValue;
			}
			else if (0 < value.CompareTo(maxValue))
			{
				return maxValue;
			}
			else
			{
				return value;
			}
		}


		/// <summary>
		/// 値をbaseValueの倍数レベルまで切り上げる。
		/// </summary>
		public static int RoundMultiple(this int value, int baseValue)
		{
			if (baseValue < 1)
			{
				throw new ArgumentOutOfRangeException();
			}

			// Adding baseValue - 1 before the truncating division rounds up: 10 with base 4 gives
			// (13 / 4) * 4 = 12, and 12 stays 12. The sum must stay within the type's range.
			return ((value + baseValue - 1) / baseValue) * baseValue;
		}


		/// <summary>
		/// 値をbaseValueの倍数レベルまで切り上げる。
		/// </summary>
		public static long RoundMultiple(this long value, long baseValue)
		{
			if (baseValue < 1L)
			{
				throw new ArgumentOutOfRangeException();
			}

			return ((value + baseValue - 1L) / baseValue) * baseValue;
		}


		/// <summary>
		/// 値をbaseValueの倍数レベルまで切り上げる。
		/// </summary>
		public static uint RoundMultiple(this uint value, uint baseValue)
		{
			if (baseValue < 1)
			{
				throw new ArgumentOutOfRangeException();
			}

			return ((value + baseValue - 1) / baseValue) * baseValue;
		}


		/// <summary>
		/// 値をbaseValueの倍数レベルまで切り上げる。
		/// </summary>
		public static ulong RoundMultiple(this ulong value, ulong baseValue)
		{
			if (baseValue < 1L)
			{
				throw new ArgumentOutOfRangeException();
			}

			return ((value + baseValue - 1L) / baseValue) * baseValue;
		}


		/// <summary>
		/// 除算。切り捨てる。非推奨。
		/// </summary>
		[Obsolete]
		public static int DivFloor(this int a, int b)
		{
			// Integer division truncates toward zero, so for negatives this differs from floor: -7
			// and 2 give -3. A zero divisor throws DivideByZeroException.
			return a / b;
		}


		/// <summary>
		/// 除算。切り捨てる。非推奨。
		/// </summary>
		[Obsolete]
		public static uint DivFloor(this uint a, uint b)
		{
			return a / b;
		}


		/// <summary>
		/// 除算。切り捨てる。非推奨。
		/// </summary>
		[Obsolete]
		public static long DivFloor(this long a, long b)
		{
			return a / b;
		}


		/// <summary>
		/// 除算。切り捨てる。
		/// </summary>
		public static ulong DivFloor(this ulong a, ulong b)
		{
			return a / b;
		}


		/// <summary>
		/// 除算。切り上げる。
		/// </summary>
		public static int DivCeil(this int a, int b)
		{
			// Uses the same add-then-truncate step as RoundMultiple: 7 and 2 give 8 / 2 = 4, and 8
			// and 2 give 9 / 2 = 4.
			return (a + b - 1) / b;
		}


		/// <summary>
		/// 除算。切り上げる。
		/// </summary>
		public static long DivCeil(this long a, long b)
		{
			return (a + b - 1L) / b;
		}


		/// <summary>
		/// 除算。切り上げる。
		/// </summary>
		public static uint DivCeil(this uint a, uint b)
		{
			return (a + b - 1u) / b;
		}


		/// <summary>
		/// 除算。切り上げる。
		/// </summary>
		public static ulong DivCeil(this ulong a, ulong b)
		{
			return (a + b - 1ul) / b;
		}


		/// <summary>
		/// 除算。丸める。
		/// </summary>
		public static int DivRound(this int a, int b)
		{
			// Math.Round rounds halves to even, so 5 / 2 gives 2 while 7 / 2 gives 4.
			return (int)Math.Round((double)a / (double)b);
		}


		/// <summary>
		/// 除算。丸める。
		/// </summary>
		public static long DivRound(this long a, long b)
		{
			// Going through double loses exactness once operands exceed 2^53.
			return (long)Math.Round((double)a / (double)b);
		}


		/// <summary>
		/// 除算。丸める。
		/// </summary>
		public static uint DivRound(this uint a, uint b)
		{
			return (uint)Math.Round((double)a / (double)b);
		}


		/// <summary>
		/// 除算。丸める。
		/// </summary>
		public static ulong DivRound(this ulong a, ulong b)
		{
			return (ulong)Math.Round((double)a / (double)b);
		}
	}
}
