/*
 * Unit tests for the pointer-backed values. PointerValue holds a boxed int* that is read as a
 * number, compared and subtracted with an Int64Value on either side; PointerAccessor writes and
 * reads values at an unmanaged address, with the width taken from the element type it was given
 * or, for object, from the value written. Each PointerAccessor test works on a 16-byte block from
 * Marshal.AllocHGlobal that the finally block frees even when an assertion fails.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Xunit;

public partial class ValueAccessors
{
	public unsafe class PointerValueTests
	{
		private static PointerValue At(long address)
		{
			// Wraps a raw address in a System.Reflection.Pointer typed int*, matching the type
			// passed alongside it.
			return new PointerValue(Pointer.Box((void*)address, typeof(int*)), typeof(int*));
		}

		private static object Compare(StackValue left, StackValue right, bool isUnsigned)
		{
			return PointerValue.CompareOrdered(left, right, isUnsigned).GetRawValue();
		}

		private static long Difference(StackValue left, StackValue right, bool checkOverflow, bool isUnsigned)
		{
			StackValue result = PointerValue.Difference(left, right, checkOverflow, isUnsigned);
			// The difference keeps the operands' int* type before it is read as a long.
			Assert.Equal(typeof(int*), result.GetValueType());
			return result.AsInt64();
		}

		[Fact]
		public void ReadsTheAddressAsANumber()
		{
			// 0x100001000 keeps only 0x1000 at 32 bits and reads as 4294971392 as double and
			// float.
			StackValue pointer = At(0x100001000L);
			Assert.Equal(0x1000, pointer.AsInt32());
			Assert.Equal(0x1000U, pointer.AsUInt32());
			Assert.Equal(0x100001000L, pointer.AsInt64());
			Assert.Equal(0x100001000UL, pointer.AsUInt64());
			Assert.Equal(4294971392.0, pointer.AsDouble());
			Assert.Equal(4294971392f, pointer.AsSingle());
			// A null pointer reads as 0 and is false, as is the zero difference of two equal
			// addresses.
			Assert.Equal(0L, new PointerValue(null, typeof(int*)).AsInt64());
			Assert.True(pointer.AsBoolean());
			Assert.False(PointerValue.Difference(At(0x10), At(0x10), false, false).AsBoolean());
			Assert.False(new PointerValue(null, typeof(int*)).AsBoolean());
			Assert.Equal(TypeCode.UInt64, pointer.GetTypeCode());
			// The copy's raw value is again a boxed Pointer to the same address.
			Assert.Equal(0x100001000L, (long)Pointer.Unbox(pointer.Copy().GetRawValue()));
		}

		[Fact]
		public void ComparesSignedOrUnsignedWithThePointerOnEitherSide()
		{
			StackValue minusOne = new Int64Value(-1);
			// The result is 64 for equal operands, 1 when the left is greater and 32 when it is
			// less under the chosen signedness: signed, -1 is below 0x10, unsigned it is the
			// largest value.
			Assert.Equal(1, Compare(At(0x10), minusOne, false));
			Assert.Equal(32, Compare(At(0x10), minusOne, true));
			Assert.Equal(32, Compare(minusOne, At(0x10), false));
			Assert.Equal(1, Compare(minusOne, At(0x10), true));
			Assert.Equal(64, Compare(new Int64Value(0x10), At(0x10), true));
			Assert.Equal(64, Compare(At(0x10), At(0x10), false));
		}

		[Fact]
		public void SubtractsCheckedUncheckedOrUnsignedWithThePointerOnEitherSide()
		{
			// 0x10 - 0x18 gives -8 signed, checked or not, and unsigned unchecked; checked
			// unsigned it goes below zero and throws, while 0x18 - 0x10 gives 8, and long.MinValue
			// - 1 overflows when checked.
			Assert.Equal(-8L, Difference(At(0x10), new Int64Value(0x18), false, false));
			Assert.Equal(-8L, Difference(At(0x10), new Int64Value(0x18), true, false));
			Assert.Equal(-8L, Difference(At(0x10), new Int64Value(0x18), false, true));
			Assert.Throws<OverflowException>(() => PointerValue.Difference(At(0x10), new Int64Value(0x18), true, true));
			Assert.Equal(8L, Difference(new Int64Value(0x18), At(0x10), true, true));
			Assert.Throws<OverflowException>(() => PointerValue.Difference(At(long.MinValue), new Int64Value(1), true, false));
		}

		[Fact]
		public void NeedsAPointerOperand()
		{
			// With no PointerValue among the operands, both operations throw InvalidCastException.
			Assert.Throws<InvalidCastException>(() => PointerValue.CompareOrdered(new Int64Value(1), new Int64Value(2), false));
			Assert.Throws<InvalidCastException>(() => PointerValue.Difference(new Int64Value(1), new Int64Value(2), false, false));
		}
	}

	public unsafe class PointerAccessorTests
	{
		private struct Pair
		{
			public int First;

			public short Second;
		}

		private static void WithMemory(Action<IntPtr> use)
		{
			IntPtr memory = Marshal.AllocHGlobal(16);
			try
			{
				use(memory);
			}
			finally
			{
				Marshal.FreeHGlobal(memory);
			}
		}

		[Fact]
		public void WritesAndReadsAValueAtAnAddress()
		{
			WithMemory(memory =>
			{
				// An int accessor writes 4 bytes that Marshal.ReadInt32 sees directly; a copy
				// writes through the same address, so the original then reads 7.
				StackValue accessor = new PointerAccessor(memory, typeof(int));
				accessor.SetRawValue(0x12345678);
				Assert.Equal(0x12345678, accessor.GetRawValue());
				Assert.Equal(0x12345678, Marshal.ReadInt32(memory));
				StackValue copy = accessor.Copy();
				copy.SetRawValue(7);
				Assert.Equal(7, accessor.AsInt32());
			});
		}

		[Fact]
		public void WritesEachValueTypeAtItsWidth()
		{
			WithMemory(memory =>
			{
				// Before each write the first 8 bytes are set to 0xFF, so AsInt64 shows how many
				// low bytes the write replaced: 'A' leaves 0xFFFFFFFFFFFF0041 and 1.0f leaves
				// 0xFFFFFFFF3F800000, while small negative values look sign-extended only because
				// the untouched bytes stay 0xFF.
				StackValue accessor = new PointerAccessor(memory, typeof(object));
				object[] values = { 'A', (sbyte)-2, (byte)0x12, (short)-3, (ushort)0xFFFE, -4, 0xFFFFFFFBU, -5L, ulong.MaxValue - 5, 1.0f, -2.0 };
				long[] expected = { unchecked((long)0xFFFFFFFFFFFF0041UL), -2, unchecked((long)0xFFFFFFFFFFFFFF12UL), -3, -2, -4, -5, -5, -6, unchecked((long)0xFFFFFFFF3F800000UL), BitConverter.DoubleToInt64Bits(-2.0) };
				for (int i = 0; i < values.Length; i++)
				{
					Marshal.WriteInt64(memory, -1);
					accessor.SetRawValue(values[i]);
					Assert.Equal(expected[i], accessor.AsInt64());
				}
				// The double written last is reread as a double and its bit pattern as a native
				// int; each later write is read back at its own width, e.g. sbyte -2 as byte 0xFE.
				Assert.Equal(-2.0, accessor.AsDouble());
				Assert.Equal(new IntPtr(BitConverter.DoubleToInt64Bits(-2.0)), accessor.AsIntPtr());
				accessor.SetRawValue(1.0f);
				Assert.Equal(1.0f, accessor.AsSingle());
				accessor.SetRawValue('B');
				Assert.Equal('B', accessor.AsChar());
				accessor.SetRawValue((sbyte)-2);
				Assert.Equal((sbyte)-2, accessor.AsSByte());
				Assert.Equal((byte)0xFE, accessor.AsByte());
				accessor.SetRawValue((short)-3);
				Assert.Equal((short)-3, accessor.AsInt16());
				Assert.Equal((ushort)0xFFFD, accessor.AsUInt16());
				accessor.SetRawValue(-4);
				Assert.Equal(0xFFFFFFFCU, accessor.AsUInt32());
				accessor.SetRawValue(ulong.MaxValue);
				Assert.Equal(ulong.MaxValue, accessor.AsUInt64());
				Assert.Equal(new UIntPtr(ulong.MaxValue), accessor.AsUIntPtr());
			});
		}

		[Fact]
		public void MarshalsAStructElementWhole()
		{
			WithMemory(memory =>
			{
				StackValue accessor = new PointerAccessor(memory, typeof(Pair));
				// A struct element is written and read back as a whole.
				accessor.SetRawValue(new Pair { First = 1, Second = 2 });
				Pair read = (Pair)accessor.GetRawValue();
				Assert.Equal(1, read.First);
				Assert.Equal(2, read.Second);
			});
		}

		[Fact]
		public void RejectsWhatItCannotWriteOrReadBack()
		{
			WithMemory(memory =>
			{
				// With element type object nothing can be read back, so GetRawValue throws
				// InvalidOperationException; a string or null cannot be written and raises
				// ArgumentException, null also for an int accessor.
				StackValue accessor = new PointerAccessor(memory, typeof(object));
				Assert.Throws<InvalidOperationException>(() => accessor.GetRawValue());
				Assert.Throws<ArgumentException>(() => accessor.SetRawValue("text"));
				Assert.Throws<ArgumentException>(() => accessor.SetRawValue(null));
				Assert.Throws<ArgumentException>(() => new PointerAccessor(memory, typeof(int)).SetRawValue(null));
			});
		}

		[Fact]
		public void BoxesAndUnboxesAPointer()
		{
			// BoxPointer yields a System.Reflection.Pointer, and UnboxPointer returns the same
			// address.
			object boxed = PointerBoxing.BoxPointer((void*)0x1234);
			Assert.IsType<Pointer>(boxed);
			Assert.Equal(0x1234L, (long)PointerBoxing.UnboxPointer(boxed));
		}
	}
}
