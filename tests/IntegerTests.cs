/*
 * Unit tests for the Int32Value and Int64Value operations and reads: bitwise combining and
 * negation, multiplication and remainders under their overflow and unsigned flags, shifts whose
 * count is masked to the operand width, narrowing reads that truncate, Copy with SetRawValue, and
 * ConvertTo in checked and unsigned modes. Results of the static Int32 operations are first
 * checked to be Int32Value before their int is unboxed.
 */
using System;
using Xunit;

public partial class ValueAccessors
{
	public class Int32Tests
	{
		private static StackValue Int(int value)
		{
			return new Int32Value(value);
		}

		private static int Read(StackValue value)
		{
			Assert.IsType<Int32Value>(value);
			return (int)value.GetRawValue();
		}

		[Fact]
		public void CombinesBitsAndNegates()
		{
			Assert.Equal(0b1000, Read(Int32Value.And(Int(0b1100), Int(0b1010))));
			Assert.Equal(0b1110, Read(Int32Value.Or(Int(0b1100), Int(0b1010))));
			Assert.Equal(0b0110, Read(Int32Value.Xor(Int(0b1100), Int(0b1010))));
			Assert.Equal(-5, Read(Int32Value.Negate(Int(5))));
			// Negating int.MinValue wraps back to int.MinValue instead of throwing.
			Assert.Equal(int.MinValue, Read(Int32Value.Negate(Int(int.MinValue))));
			Assert.Equal(-1, Read(Int32Value.BitwiseNot(Int(0))));
		}

		[Fact]
		public void MultipliesSignedOrUnsignedWithOrWithoutCheck()
		{
			// 0x10000 squared is 2^32, which wraps to 0 unchecked and overflows checked; -1 times
			// 2 gives -2 signed, and -2 unsigned unchecked, but checked unsigned overflows because
			// -1 is then read as uint.MaxValue.
			Assert.Equal(0, Read(Int32Value.Multiply(Int(0x10000), Int(0x10000), false, false)));
			Assert.Throws<OverflowException>(() => Int32Value.Multiply(Int(0x10000), Int(0x10000), true, false));
			Assert.Equal(-2, Read(Int32Value.Multiply(Int(-1), Int(2), true, false)));
			Assert.Equal(-2, Read(Int32Value.Multiply(Int(-1), Int(2), false, true)));
			Assert.Throws<OverflowException>(() => Int32Value.Multiply(Int(-1), Int(2), true, true));
		}

		[Fact]
		public void TakesRemaindersSignedOrUnsigned()
		{
			// Signed -7 % 3 keeps the dividend's sign, giving -1; unsigned, -1 is 4294967295,
			// which 3 divides exactly, giving 0; int.MinValue % -1 overflows rather than yielding
			// 0.
			Assert.Equal(-1, Read(Int32Value.Remainder(Int(-7), Int(3), false)));
			Assert.Equal(0, Read(Int32Value.Remainder(Int(-1), Int(3), true)));
			Assert.Throws<DivideByZeroException>(() => Int32Value.Remainder(Int(1), Int(0), false));
			Assert.Throws<DivideByZeroException>(() => Int32Value.Remainder(Int(1), Int(0), true));
			Assert.Throws<OverflowException>(() => Int32Value.Remainder(Int(int.MinValue), Int(-1), false));
		}

		[Fact]
		public void ShiftsRightSignedOrUnsignedByAMaskedCount()
		{
			// The count 33 masks to 1: signed -8 shifts to -4, while an unsigned shift of
			// int.MinValue brings in a zero bit, giving 0x40000000.
			Assert.Equal(-4, Read(Int32Value.ShiftRight(Int(-8), Int(33), false)));
			Assert.Equal(0x40000000, Read(Int32Value.ShiftRight(Int(int.MinValue), Int(1), true)));
		}

		[Fact]
		public void ReadsTruncateOrExtend()
		{
			// 70000 is 0x11170; the 16-bit and char reads drop the top bits, leaving 0x1170, which
			// is 4464.
			StackValue value = Int(70000);
			Assert.Equal((short)4464, value.AsInt16());
			Assert.Equal((ushort)4464, value.AsUInt16());
			Assert.Equal((char)4464, value.AsChar());
			Assert.Equal(70000.0, value.AsDouble());
			// -1 sign-extends to a long, reads as uint.MaxValue unsigned, and zero-extends to
			// 0xFFFFFFFF as ulong.
			Assert.Equal(-1L, Int(-1).AsInt64());
			Assert.Equal(uint.MaxValue, Int(-1).AsUInt32());
			Assert.Equal(0xFFFFFFFFUL, Int(-1).AsUInt64());
			Assert.Equal(TypeCode.Int32, value.GetTypeCode());
			Assert.Equal(typeof(int), value.GetValueType());
		}

		[Fact]
		public void SetsFromAnObjectAndCopiesApart()
		{
			StackValue value = Int(1);
			StackValue copy = value.Copy();
			// The string is parsed into the copy while the original keeps 1; a long beyond int
			// range is refused with OverflowException.
			copy.SetRawValue("12");
			Assert.Equal(1, value.GetRawValue());
			Assert.Equal(12, copy.GetRawValue());
			Assert.Throws<OverflowException>(() => copy.SetRawValue(3000000000L));
		}

		[Fact]
		public void ConvertsCheckedAndUnsigned()
		{
			// Without the unsigned flag, conversion is checked against the target's range, so 300
			// misses byte and -1 misses ulong; with it, -1 is first read as 4294967295, which then
			// overflows int; IntPtr and UIntPtr follow those two readings, and float is refused
			// with ArgumentException.
			Assert.Equal((sbyte)100, Int(100).ConvertTo(typeof(sbyte), false));
			Assert.Throws<OverflowException>(() => Int(300).ConvertTo(typeof(byte), false));
			Assert.Throws<OverflowException>(() => Int(-1).ConvertTo(typeof(ulong), false));
			Assert.Equal(uint.MaxValue, Int(-1).ConvertTo(typeof(uint), true));
			Assert.Equal(4294967295L, Int(-1).ConvertTo(typeof(long), true));
			Assert.Equal(4294967295.0, Int(-1).ConvertTo(typeof(double), true));
			Assert.Throws<OverflowException>(() => Int(-1).ConvertTo(typeof(int), true));
			Assert.Equal(new IntPtr(-1), Int(-1).ConvertTo(typeof(IntPtr), false));
			Assert.Equal(new UIntPtr(uint.MaxValue), Int(-1).ConvertTo(typeof(UIntPtr), true));
			Assert.Throws<ArgumentException>(() => Int(1).ConvertTo(typeof(float), false));
		}
	}

	public class Int64Tests
	{
		[Fact]
		public void ShiftsLeftByTheLowSixBitsOfTheCount()
		{
			// A count of -1 keeps its low six bits, 63, so 1 moves to the sign bit and becomes
			// long.MinValue.
			StackValue result = Int64Value.ShiftLeft(new Int64Value(1), new Int32Value(-1));
			Assert.Equal(long.MinValue, result.GetRawValue());
		}

		[Fact]
		public void ReadsTruncateToEachWidth()
		{
			// 0x18000FF85 truncates to 0x8000FF85 at 32 bits, to 0xFF85 (-123 signed) at 16 bits
			// and to 0x85 (-123 signed) at 8 bits.
			StackValue value = new Int64Value(0x18000FF85L);
			Assert.Equal(unchecked((int)0x8000FF85), value.AsInt32());
			Assert.Equal(0x8000FF85U, value.AsUInt32());
			Assert.Equal((short)-123, value.AsInt16());
			Assert.Equal((ushort)0xFF85, value.AsUInt16());
			Assert.Equal((byte)0x85, value.AsByte());
			Assert.Equal((sbyte)-123, value.AsSByte());
			Assert.Equal(0x18000FF85UL, value.AsUInt64());
			Assert.Equal(0x18000FF85L, value.AsInt64());
			Assert.Equal((double)0x18000FF85L, value.AsDouble());
			// 16777217 is 2^24 + 1, which a float cannot hold, so AsSingle gives 16777216.
			Assert.Equal(16777216f, new Int64Value(16777217).AsSingle());
			Assert.Equal(new IntPtr(0x18000FF85L), value.AsIntPtr());
			Assert.Equal(new UIntPtr(ulong.MaxValue), new Int64Value(-1).AsUIntPtr());
			Assert.Equal(TypeCode.Int64, value.GetTypeCode());
		}

		[Fact]
		public void SetsFromAnObjectAndCopiesApart()
		{
			StackValue value = new Int64Value(1);
			StackValue copy = value.Copy();
			// Setting 2.5 stores 2 in the copy and leaves the original at 1.
			copy.SetRawValue(2.5);
			Assert.Equal(1L, value.GetRawValue());
			Assert.Equal(2L, copy.GetRawValue());
		}

		[Fact]
		public void ConvertsCheckedAndUnsigned()
		{
			StackValue minusOne = new Int64Value(-1);
			// -1 fits short and long signed; read unsigned as ulong.MaxValue it fits ulong,
			// UIntPtr and double but overflows long, and uint and UIntPtr reject it without the
			// flag; float and decimal raise ArgumentException.
			Assert.Equal((short)-1, minusOne.ConvertTo(typeof(short), false));
			Assert.Throws<OverflowException>(() => new Int64Value(300).ConvertTo(typeof(byte), false));
			Assert.Throws<OverflowException>(() => minusOne.ConvertTo(typeof(uint), false));
			Assert.Throws<OverflowException>(() => minusOne.ConvertTo(typeof(UIntPtr), false));
			Assert.Equal(ulong.MaxValue, minusOne.ConvertTo(typeof(ulong), true));
			Assert.Equal(new UIntPtr(ulong.MaxValue), minusOne.ConvertTo(typeof(UIntPtr), true));
			Assert.Equal(18446744073709551615.0, minusOne.ConvertTo(typeof(double), true));
			Assert.Throws<OverflowException>(() => minusOne.ConvertTo(typeof(long), true));
			Assert.Equal(-1L, minusOne.ConvertTo(typeof(long), false));
			Assert.Equal(new IntPtr(-1), minusOne.ConvertTo(typeof(IntPtr), false));
			Assert.Throws<ArgumentException>(() => minusOne.ConvertTo(typeof(float), false));
			Assert.Throws<ArgumentException>(() => minusOne.ConvertTo(typeof(decimal), false));
		}
	}
}
