/*
 * Unit tests for the narrow values BooleanValue, CharLiteral, ByteLiteral, SByteLiteral,
 * UInt32Value and UInt64Value, and for ObjectValue. They check that SetRawValue converts under
 * Convert's rules and range checks, that reads at other widths keep the low bits or extend them,
 * that AsPrimitive widens to an int or to an Int64Value, that copies are independent, and how
 * ObjectValue tests truth and compares references.
 */
using System;
using Xunit;

public partial class ValueAccessors
{
	public class SmallValueTests
	{
		[Fact]
		public void SetsFromAnObjectUnderConvertsRules()
		{
			StackValue boolean = new BooleanValue(false);
			// A nonzero int sets true and "FALSE" parses regardless of case, but "yes" raises
			// FormatException.
			boolean.SetRawValue(2);
			Assert.Equal(true, boolean.GetRawValue());
			boolean.SetRawValue("FALSE");
			Assert.Equal(false, boolean.GetRawValue());
			Assert.Throws<FormatException>(() => boolean.SetRawValue("yes"));

			StackValue character = new CharLiteral('a');
			// A one-character string sets a char; two characters or a value past 0xFFFF are
			// rejected.
			character.SetRawValue("A");
			Assert.Equal('A', character.GetRawValue());
			Assert.Throws<FormatException>(() => character.SetRawValue("AB"));
			Assert.Throws<OverflowException>(() => character.SetRawValue(65536));

			StackValue unsignedByte = new ByteLiteral(0);
			unsignedByte.SetRawValue("200");
			Assert.Equal((byte)200, unsignedByte.GetRawValue());
			Assert.Throws<OverflowException>(() => unsignedByte.SetRawValue(256));
			Assert.Throws<FormatException>(() => unsignedByte.SetRawValue("x"));

			StackValue signedByte = new SByteLiteral(0);
			// Each type rejects values outside its range: -128 fits sbyte but 128 does not, and -1
			// fits neither unsigned type.
			signedByte.SetRawValue(-128L);
			Assert.Equal((sbyte)-128, signedByte.GetRawValue());
			Assert.Throws<OverflowException>(() => signedByte.SetRawValue(128));

			Assert.Throws<OverflowException>(() => new UInt32Value(0).SetRawValue(-1));
			Assert.Throws<OverflowException>(() => new UInt64Value(0).SetRawValue(-1));
		}

		[Fact]
		public void ReadsAtOtherWidths()
		{
			// Reads keep the low bits: 0x0141 gives 0x41, 233 and 300 give -23 and 44 as sbyte,
			// 4294967296 gives 0 as int; unsigned sources zero-extend, as 200 stays 200 in a
			// short, while sbyte -1 sign-extends to uint.MaxValue.
			Assert.Equal((byte)0x41, new CharLiteral('\u0141').AsByte());
			Assert.Equal((sbyte)-23, new CharLiteral((char)233).AsSByte());
			Assert.Equal((short)-1, new CharLiteral('\uFFFF').AsInt16());
			Assert.Equal(0xFFFFU, new CharLiteral('\uFFFF').AsUInt32());
			Assert.Equal((sbyte)-56, new ByteLiteral(200).AsSByte());
			Assert.Equal((short)200, new ByteLiteral(200).AsInt16());
			Assert.Equal((byte)255, new SByteLiteral(-1).AsByte());
			Assert.Equal((ushort)65535, new SByteLiteral(-1).AsUInt16());
			Assert.Equal(uint.MaxValue, new SByteLiteral(-1).AsUInt32());
			Assert.Equal((short)-1, new UInt32Value(65535).AsInt16());
			Assert.Equal(int.MinValue, new UInt32Value(2147483648).AsInt32());
			Assert.Equal((sbyte)44, new UInt32Value(300).AsSByte());
			Assert.Equal(0, new UInt64Value(4294967296).AsInt32());
			Assert.Equal(-1L, new UInt64Value(ulong.MaxValue).AsInt64());
			Assert.Equal((ushort)1, new UInt64Value(65537).AsUInt16());
			Assert.Equal(1, new BooleanValue(true).AsInt32());
		}

		[Fact]
		public void WidensThroughAsPrimitive()
		{
			// AsPrimitive turns true and false into 1 and 0, 'A' into 65 and uint.MaxValue into
			// -1, and a ulong into an Int64Value holding the same bits.
			Assert.Equal(1, new BooleanValue(true).AsPrimitive().GetRawValue());
			Assert.Equal(0, new BooleanValue(false).AsPrimitive().GetRawValue());
			Assert.Equal(65, new CharLiteral('A').AsPrimitive().GetRawValue());
			Assert.Equal(255, new ByteLiteral(255).AsPrimitive().GetRawValue());
			Assert.Equal(-5, new SByteLiteral(-5).AsPrimitive().GetRawValue());
			Assert.Equal(-1, new UInt32Value(uint.MaxValue).AsPrimitive().GetRawValue());
			AccessorBase wide = new UInt64Value(0x100000001UL).AsPrimitive();
			Assert.IsType<Int64Value>(wide);
			Assert.Equal(0x100000001L, wide.GetRawValue());
		}

		[Fact]
		public void CopiesApart()
		{
			// Each starting value is nonzero, so writing 0 to the copy must change it while the
			// original keeps its value.
			StackValue[] values = { new BooleanValue(true), new CharLiteral('A'), new ByteLiteral(1), new SByteLiteral(1), new UInt32Value(1), new UInt64Value(1) };
			foreach (StackValue value in values)
			{
				object before = value.GetRawValue();
				StackValue copy = value.Copy();
				Assert.Equal(before, copy.GetRawValue());
				copy.SetRawValue(0);
				Assert.Equal(before, value.GetRawValue());
				Assert.NotEqual(before, copy.GetRawValue());
			}
		}
	}

	public class ObjectValueTests
	{
		[Fact]
		public void IsTrueWhenItHoldsAReference()
		{
			// AsBoolean checks only for a reference, so a boxed 0 is true.
			Assert.False(new ObjectValue(null).AsBoolean());
			Assert.True(new ObjectValue(0).AsBoolean());
		}

		[Fact]
		public void ComparesByReference()
		{
			object shared = new object();
			// The result is 64 for the same reference or two nulls, 32 for two separate boxes of 5
			// or a null left operand, and 1 when only the right is null.
			Assert.Equal(64, ObjectValue.Compare(new ObjectValue(shared), new ObjectValue(shared)).GetRawValue());
			Assert.Equal(64, ObjectValue.Compare(new ObjectValue(null), new ObjectValue(null)).GetRawValue());
			Assert.Equal(32, ObjectValue.Compare(new ObjectValue(5), new ObjectValue(5)).GetRawValue());
			Assert.Equal(32, ObjectValue.Compare(new ObjectValue(null), new ObjectValue(shared)).GetRawValue());
			Assert.Equal(1, ObjectValue.Compare(new ObjectValue(shared), new ObjectValue(null)).GetRawValue());
		}
	}
}
