/*
 * Unit tests for how the StackValue accessors read, convert, copy and overwrite what they hold:
 * native-sized integers, enums of several widths, methods handed out as function pointers, boxed
 * objects, and the default members that throw. Each test builds an accessor through its own
 * constructor and then checks it only through the shared StackValue surface, so one value is read
 * at many widths side by side. Where a copy is written after Copy, the original is read again to
 * show that the two do not share storage.
 */
using System;
using System.Reflection;
using Xunit;

public partial class ValueAccessors
{
	public unsafe class NativeIntTests
	{
		[Fact]
		public void IntPtrAccessorReadsItsAddress()
		{
			// 0x100000005 has bit 32 set above a low value of 5, so the 32- and 16-bit reads keep
			// only 5 while the 64-bit and pointer reads keep the whole address; building this
			// IntPtr needs a 64-bit process.
			StackValue accessor = new IntPtrAccessor(new IntPtr(0x100000005L));
			Assert.Equal(new IntPtr(0x100000005L), accessor.AsIntPtr());
			Assert.Equal(0x100000005L, accessor.AsInt64());
			Assert.Equal(5, accessor.AsInt32());
			Assert.Equal((ushort)5, accessor.AsUInt16());
			Assert.Equal(new UIntPtr(0x100000005UL), accessor.AsUIntPtr());
			Assert.Equal(0x100000005L, (long)accessor.AsPointer());
			// The type code reported is Int64, while GetValueType still names IntPtr itself.
			Assert.Equal(TypeCode.Int64, accessor.GetTypeCode());
			Assert.Equal(typeof(IntPtr), accessor.GetValueType());
			// A checked conversion to int overflows because the value is above int.MaxValue, even
			// though AsInt32 truncates it to 5 without complaint.
			Assert.Throws<OverflowException>(() => accessor.ConvertTo(typeof(int), false));
			Assert.True(accessor.AsBoolean());
			StackValue copy = accessor.Copy();
			copy.SetRawValue(IntPtr.Zero);
			Assert.False(copy.AsBoolean());
			Assert.Equal(0L, copy.AsInt64());
			Assert.Equal(5, accessor.AsInt32());
			// SetRawValue takes only an IntPtr here; a boxed long is refused with
			// InvalidCastException rather than converted.
			Assert.Throws<InvalidCastException>(() => copy.SetRawValue(5L));
		}

		[Fact]
		public void UIntPtrAccessorKeepsTheBits()
		{
			// ulong.MaxValue sets all 64 bits, so each signed read sees -1 and each unsigned read
			// sees the maximum.
			StackValue accessor = new UIntPtrAccessor(new UIntPtr(ulong.MaxValue));
			Assert.Equal(new UIntPtr(ulong.MaxValue), accessor.AsUIntPtr());
			Assert.Equal(ulong.MaxValue, accessor.AsUInt64());
			Assert.Equal(-1L, accessor.AsInt64());
			Assert.Equal(new IntPtr(-1), accessor.AsIntPtr());
			Assert.Equal((sbyte)-1, accessor.AsSByte());
			Assert.Equal(ulong.MaxValue, accessor.ConvertTo(typeof(ulong), true));
			Assert.True(accessor.AsBoolean());
			StackValue copy = accessor.Copy();
			copy.SetRawValue(UIntPtr.Zero);
			Assert.False(copy.AsBoolean());
			Assert.True(accessor.AsBoolean());
		}
	}

	public class EnumAccessorTests
	{
		/// <summary>
		/// Backed by uint with all 32 bits set, so a signed 32-bit read of it gives -1.
		/// </summary>
		private enum Wide : uint
		{
			All = 0xFFFFFFFF
		}

		private enum Small : byte
		{
			Top = 200
		}

		private enum Big : ulong
		{
			Top = ulong.MaxValue
		}

		[Fact]
		public void ReadsA32BitEnumReinterpretedAsSigned()
		{
			StackValue accessor = new EnumAccessor(Wide.All);
			// A uint-backed enum reports Int32 and resolves to an Int32Value, so its bits read as
			// -1; signed reads extend that sign to 64 bits, while the unsigned reads zero-extend
			// to 0xFFFFFFFF.
			Assert.Equal(TypeCode.Int32, accessor.GetTypeCode());
			Assert.Equal(typeof(Wide), accessor.GetValueType());
			Assert.Equal(Wide.All, accessor.GetRawValue());
			Assert.Equal(-1, accessor.AsInt32());
			Assert.Equal(-1L, accessor.AsInt64());
			Assert.Equal(0xFFFFFFFFUL, accessor.AsUInt64());
			Assert.Equal(new IntPtr(-1), accessor.AsIntPtr());
			Assert.Equal(new UIntPtr(0xFFFFFFFFUL), accessor.AsUIntPtr());
			// The unsigned flag chooses how the same bits convert: with it they give
			// uint.MaxValue, without it -1 as int; a byte-backed 200 converts to byte unchanged.
			Assert.Equal(uint.MaxValue, accessor.ConvertTo(typeof(uint), true));
			Assert.Equal(-1, accessor.ConvertTo(typeof(int), false));
			Assert.Equal((byte)200, new EnumAccessor(Small.Top).ConvertTo(typeof(byte), false));
			Assert.IsType<Int32Value>(accessor.Resolve());
		}

		[Fact]
		public void ReadsA64BitEnumReinterpretedAsSigned()
		{
			StackValue accessor = new EnumAccessor(Big.Top);
			Assert.Equal(TypeCode.Int64, accessor.GetTypeCode());
			Assert.Equal(-1L, accessor.AsInt64());
			Assert.Equal(ulong.MaxValue, accessor.AsUInt64());
			Assert.Equal(ulong.MaxValue, accessor.ConvertTo(typeof(ulong), true));
			// The copy's raw value is still the enum member, not just its number.
			Assert.Equal(Big.Top, accessor.Copy().GetRawValue());
		}

		[Fact]
		public void RejectsNullAndNonEnums()
		{
			// Null is refused at construction with ArgumentException, and a plain int given to
			// SetRawValue is refused with InvalidCastException instead of being turned into the
			// enum.
			Assert.Throws<ArgumentException>(() => new EnumAccessor(null));
			Assert.Throws<InvalidCastException>(() => new EnumAccessor(Big.Top).SetRawValue(5));
		}
	}

	public unsafe class MethodAccessorTests
	{
		private static int Twice(int value)
		{
			return value * 2;
		}

		[Fact]
		public void IsTrueWhenItHoldsAMethod()
		{
			Assert.False(new MethodAccessor(null).AsBoolean());
			Assert.True(new MethodAccessor(typeof(MethodAccessorTests).GetMethod(nameof(Twice), BindingFlags.NonPublic | BindingFlags.Static)).AsBoolean());
		}

		[Fact]
		public void GivesAFunctionPointerThatCallsTheMethod()
		{
			StackValue accessor = new MethodAccessor(typeof(MethodAccessorTests).GetMethod(nameof(Twice), BindingFlags.NonPublic | BindingFlags.Static));
			// The copy's AsIntPtr is cast to an unmanaged function pointer and called; 21 doubled
			// gives 42, so the address reaches Twice itself.
			delegate*<int, int> twice = (delegate*<int, int>)accessor.Copy().AsIntPtr();
			Assert.Equal(42, twice(21));
		}
	}

	public unsafe class StackValueTests
	{
		private class Holder
		{
			public int Count;
		}

		[Fact]
		public void ToStringOfNullIsNull()
		{
			// A held null makes ToString return null, while a held 12 formats as "12".
			Assert.Null(new ObjectValue(null).ToString());
			Assert.Equal("12", new ObjectValue(12).ToString());
		}

		[Fact]
		public void NativeIntReadsTakeOnlyTheirExactBoxedType()
		{
			// AsIntPtr and AsUIntPtr accept only a boxed value of exactly their own type; a long,
			// the other native type or null gives InvalidOperationException rather than a
			// conversion.
			Assert.Equal(new IntPtr(5), new ObjectValue(new IntPtr(5)).AsIntPtr());
			Assert.Throws<InvalidOperationException>(() => new ObjectValue(5L).AsIntPtr());
			Assert.Throws<InvalidOperationException>(() => new ObjectValue(new UIntPtr(5)).AsIntPtr());
			Assert.Throws<InvalidOperationException>(() => new ObjectValue(null).AsIntPtr());
			Assert.Equal(new UIntPtr(5), new ObjectValue(new UIntPtr(5)).AsUIntPtr());
			Assert.Throws<InvalidOperationException>(() => new ObjectValue(new IntPtr(5)).AsUIntPtr());
			Assert.Throws<InvalidOperationException>(() => new ObjectValue(null).AsUIntPtr());
		}

		[Fact]
		public void SetsAFieldOfTheHeldObject()
		{
			Holder holder = new Holder();
			new ObjectValue(holder).SetFieldValue(typeof(Holder).GetField(nameof(Holder.Count)), 7);
			Assert.Equal(7, holder.Count);
		}

		[Fact]
		public void DefaultReadsGoThroughConvert()
		{
			// These reads follow Convert's rules: "42" parses at each width, 300 overflows a byte,
			// "x" raises FormatException and a bare object raises InvalidCastException.
			StackValue text = new ObjectValue("42");
			Assert.Equal(42, text.AsInt32());
			Assert.Equal(42L, text.AsInt64());
			Assert.Equal(42.0, text.AsDouble());
			Assert.Equal((byte)42, text.AsByte());
			Assert.Throws<OverflowException>(() => new ObjectValue(300).AsByte());
			Assert.Throws<FormatException>(() => new ObjectValue("x").AsInt16());
			Assert.Throws<InvalidCastException>(() => new ObjectValue(new object()).AsUInt64());
		}

		[Fact]
		public void DefaultsThatHaveNoValueThrow()
		{
			// On a CharLiteral, GetTypeCode and ConvertTo throw InvalidOperationException, as do
			// GetValueType and AsPointer on a UInt32Value; IsNull is false and Resolve returns the
			// same instance.
			StackValue value = new CharLiteral('A');
			Assert.Throws<InvalidOperationException>(() => value.GetTypeCode());
			Assert.Throws<InvalidOperationException>(() => value.ConvertTo(typeof(int), false));
			Assert.Throws<InvalidOperationException>(() => new UInt32Value(1).GetValueType());
			Assert.Throws<InvalidOperationException>(() => new UInt32Value(1).AsPointer());
			Assert.False(value.IsNull());
			Assert.Same(value, value.Resolve());
		}
	}
}
