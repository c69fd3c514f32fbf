using System;

namespace PELBEVAN.Utilities.ValueHelper
{
	public static class ValueExtension
	{
		/// <summary>
		/// baseValueに近い値にshortValueを補正する(±のintクラス)
		/// </summary>
		/// <param name="shortValue"></param>
		/// <param name="baseValue">SystemClockDateTimeUの値</param>
		/// <returns></returns>
		public static long ExpandToAround(this int shortValue, long baseValue)
		{
			// The signed value is reinterpreted as its 32-bit pattern, so -1 becomes 0xFFFFFFFF
			// before the expansion.
			return (long)((uint)shortValue).ExpandToAround((ulong)baseValue);
		}


		/// <summary>
		/// baseValueに近い値にshortValueを補正する(+のintクラス)
		/// </summary>
		/// <param name="shortValue"></param>
		/// <param name="baseValue">SystemClockDateTimeUの値</param>
		/// <returns></returns>
		public static long ExpandToAround(this uint shortValue, long baseValue)
		{
			return (long)shortValue.ExpandToAround((ulong)baseValue);
		}


		/// <summary>
		/// baseValueに近い値にshortValueを補正する
		/// </summary>
		/// <param name="shortValue"></param>
		/// <param name="baseValue">SystemClockDateTimeUの値</param>
		/// <returns></returns>
		public static ulong ExpandToAround(this uint shortValue, ulong baseValue)
		{
			// The upper 32 bits of baseValue are kept and the 32-bit value replaces the lower
			// half.
			ulong hi = 0xffffffff00000000uL;
			ulong loopAroundTicks = 0x100000000uL;

			long threshold = 0x80000000L;

			// baseValueのローテートアラウンドなアドレス空間を想定し、
			// shortValueを、
			// ローテートアラウンドして近くなるアドレスに補正する。
			//
			ulong adjustedValue = (baseValue & hi) | shortValue;

			// The unsigned difference read as signed gives the distance along the wrap. A gap of
			// 2^31 or more means the value belongs in the neighbouring 2^32 block. For example,
			// base 0x1_0000_0010 and short 0xFFFFFFF0 give 0x1_FFFFFFF0, which is too far ahead,
			// so the result becomes 0x0_FFFFFFF0.
			if (threshold <= (long)(adjustedValue - baseValue))
			{
				adjustedValue -= loopAroundTicks;
			}
			else if (threshold <= (long)(baseValue - adjustedValue))
			{
				// This is the mirror case. For base 0x1_FFFFFFF0 and short 0x10, the result moves
				// to 0x2_00000010.
				adjustedValue += loopAroundTicks;
			}

			return adjustedValue;
		}


		/// <summary>
		/// value の 指定したbit(初点は右ゼロ)に 1 が立っているか。
		/// </summary>
		public static bool BitTest(this byte value, int bit)
		{
			if (bit < 0 || 8 <= bit)
			{
				throw new ArgumentOutOfRangeException();
			}

			// bit is limited to 0..7 above, so the shift stays inside the byte.
			uint bitMask = (uint)0x1 << bit;
			return (value & bitMask) != 0;
		}


		/// <summary>
		/// value の 指定したビット(初点は右ゼロ)に 1 が立っているか。
		/// </summary>
		public static bool BitTest(this ushort value, int bit)
		{
			if (bit < 0 || 16 <= bit)
			{
				throw new ArgumentOutOfRangeException();
			}

			uint bitMask = (uint)0x1 << bit;
			return (value & bitMask) != 0;
		}


		/// <summary>
		/// value の 指定したビット(初点は右ゼロ)に 1 が立っているか。
		/// </summary>
		public static bool BitTest(this uint value, int bit)
		{
			if (bit < 0 || 32 <= bit)
			{
				throw new ArgumentOutOfRangeException();
			}

			uint bitMask = (uint)0x1 << bit;
			return (value & bitMask) != 0;
		}


		/// <summary>
		/// value の 指定したビット(初点は右ゼロ)に 1 が立っているか。
		/// </summary>
		public static bool BitTest(this ulong value, int bit)
		{
			if (bit < 0 || 64 <= bit)
			{
				throw new ArgumentOutOfRangeException();
			}

			ulong bitMask = (ulong)0x1 << bit;
			return (value & bitMask) != 0;
		}


		/// <summary>
		/// value の 指定したビットに 1 が立っているか。
		/// 
		/// 指定する bitMask は、最大1つのbitをONしていること。
		/// </summary>
		/// <param name="bitMask"></param>
		/// <returns></returns>
		public static bool BitTest(this byte value, byte bitMask)
		{
			// Any overlap counts as true, so a mask with several bits set tests whether any of
			// them is set, not all.
			return (value & bitMask) != 0;
		}


		/// <summary>
		/// value の 指定したビットに 1 が立っているか。
		/// 
		/// 指定する bitMask は、最大1つのbitをONしていること。
		/// </summary>
		public static bool BitTest(this ushort value, ushort bitMask)
		{
			return (value & bitMask) != 0;
		}


		/// <summary>
		/// value の 指定したビットに 1 が立っているか。
		/// 
		/// 指定する bitMask は、最大1つのbitをONしていること。
		/// </summary>
		public static bool BitTest(this uint value, uint bitMask)
		{
			return (value & bitMask) != 0;
		}


		/// <summary>
		/// value の 指定したビットに 1 が立っているか。
		/// 
		/// 指定する bitMask は、最大1つのbitをONしていること。
		/// </summary>
		public static bool BitTest(this ulong value, ulong bitMask)
		{
			return (value & bitMask) != 0;
		}
	}
}
