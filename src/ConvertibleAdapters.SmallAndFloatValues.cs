/*
 * Wraps single primitive values (float, double, string, short, ushort, bool, char, byte, sbyte)
 * behind a common value API, so callers can read each one as another numeric type, box it, copy it
 * and overwrite it from an object. The static Add, Subtract, Multiply, Divide, Negate and Compare
 * helpers on the float and double wrappers all work the same way: when isUnsigned is set, each
 * operand is first mapped through ToUnsignedValue; both are then read as float or double, and the
 * result is wrapped in a new instance. The small integer, bool and char wrappers widen to
 * Int32Value in ToTypedValue. Resolve returns a new wrapper holding the same value.
 */
using System;

public partial class ConvertibleAdapters
{

	private sealed partial class SingleValue : ValueBase
	{

		public override bool AsBoolean()
		{
			// Convert.ToBoolean on a float is true for any nonzero value, and NaN also counts as
			// nonzero.
			return Convert.ToBoolean(this.singleValue);
		}

		public override object ConvertTo(Type type, bool isUnsigned)
		{
			// IntPtr and UIntPtr report TypeCode.Object, so they are tested before the switch;
			// otherwise they would reach the default case and throw.
			if (type == typeof(IntPtr))
			{
				// The checked cast truncates toward zero (3.7f becomes 3) and throws
				// OverflowException for NaN or values outside the long range.
				return new IntPtr(checked((long)this.singleValue));
			}
			if (type == typeof(UIntPtr))
			{
				return new UIntPtr(checked((ulong)this.singleValue));
			}
			switch (Type.GetTypeCode(type))
			{
			case TypeCode.SByte:
				// With isUnsigned the value passes through a checked uint first, so negatives
				// throw and only 0 to 127 survive: 100f becomes 100u and then 100, while 200f
				// fails at the sbyte step.
				if (!isUnsigned)
				{
					return checked((sbyte)this.singleValue);
				}
				return checked((sbyte)checked((uint)this.singleValue));
			case TypeCode.Byte:
				return checked((byte)this.singleValue);
			case TypeCode.Int16:
				if (!isUnsigned)
				{
					return checked((short)this.singleValue);
				}
				// checked covers both casts here, so this behaves like the sbyte case: negatives
				// fail at uint and values above 32767 fail at short.
				return checked((short)(uint)this.singleValue);
			case TypeCode.UInt16:
				return checked((ushort)this.singleValue);
			case TypeCode.Int32:
				return checked((int)this.singleValue);
			case TypeCode.UInt32:
				return checked((uint)this.singleValue);
			case TypeCode.Int64:
				return checked((long)this.singleValue);
			case TypeCode.UInt64:
				return checked((ulong)this.singleValue);
			default:
				// Single, Double, Boolean, Char and every other code not listed end here.
				throw new ArgumentException();
			}
		}

		public static IValue Add(IValue left, IValue right, bool checkOverflow, bool isUnsigned)
		{
			// Float addition overflows to infinity rather than throwing, and checkOverflow is not
			// read.
			IValue leftValue = isUnsigned ? left.ToUnsignedValue() : left;
			float leftSingle = leftValue.ToSingle();
			IValue rightValue = isUnsigned ? right.ToUnsignedValue() : right;
			float rightSingle = rightValue.ToSingle();
			return new SingleValue(leftSingle + rightSingle);
		}

		public override UIntPtr ToUIntPtr()
		{
			ulong value;
			// The width follows the pointer size; the casts are unchecked, so out-of-range floats
			// produce no exception.
			if (IntPtr.Size == 4)
			{
				value = (uint)this.singleValue;
			}
			else
			{
				value = (ulong)this.singleValue;
			}
			return new UIntPtr(value);
		}

		public static IValue Subtract(IValue left, IValue right, bool checkOverflow, bool isUnsigned)
		{
			IValue leftValue = isUnsigned ? left.ToUnsignedValue() : left;
			float leftSingle = leftValue.ToSingle();
			IValue rightValue = isUnsigned ? right.ToUnsignedValue() : right;
			float rightSingle = rightValue.ToSingle();
			return new SingleValue(leftSingle - rightSingle);
		}

		public override float ToSingle()
		{
			return this.singleValue;
		}

	}

	private sealed partial class DoubleValue : ValueBase
	{

		/// <summary>
		/// Every conversion reads this value, and SetValue overwrites it.
		/// </summary>
		private double storedDouble;

		public override uint ToUInt32()
		{
			// The double is truncated toward zero with no range check.
			return (uint)this.storedDouble;
		}

		public override object GetBoxedValue()
		{
			return this.storedDouble;
		}

		public override char ToChar()
		{
			// Goes through ushort with truncation, so 65.9 becomes 65 and then 'A'.
			return (char)((ushort)this.storedDouble);
		}

		public override IntPtr ToIntPtr()
		{
			long value;
			if (IntPtr.Size == 4)
			{
				value = (int)this.storedDouble;
			}
			else
			{
				value = (long)this.storedDouble;
			}
			return new IntPtr(value);
		}

		public override byte ToByte()
		{
			return (byte)this.storedDouble;
		}

		public static IValue Add(IValue left, IValue right, bool checkOverflow, bool isUnsigned)
		{
			IValue leftValue = isUnsigned ? left.ToUnsignedValue() : left;
			double leftDouble = leftValue.ToDouble();
			IValue rightValue = isUnsigned ? right.ToUnsignedValue() : right;
			double rightDouble = rightValue.ToDouble();
			return new DoubleValue(leftDouble + rightDouble);
		}

		public override ushort AsUInt16()
		{
			return (ushort)this.storedDouble;
		}

		public override TypeCode GetTypeCode()
		{
			return TypeCode.Double;
		}

		public override double ToDouble()
		{
			return this.storedDouble;
		}

		public override bool AsBoolean()
		{
			return Convert.ToBoolean(this.storedDouble);
		}

		public override int ToInt32()
		{
			return (int)this.storedDouble;
		}

		public static IValue Negate(IValue operand)
		{
			// The operand is read as a double with no unsigned remapping, unlike the binary
			// helpers.
			return new DoubleValue(-operand.ToDouble());
		}

		public static IValue Divide(IValue left, IValue right, bool isUnsigned)
		{
			IValue leftValue = isUnsigned ? left.ToUnsignedValue() : left;
			double leftDouble = leftValue.ToDouble();
			IValue rightValue = isUnsigned ? right.ToUnsignedValue() : right;
			double rightDouble = rightValue.ToDouble();
			// Division by zero does not throw: 1.0/0.0 gives positive infinity and 0.0/0.0 gives
			// NaN.
			return new DoubleValue(leftDouble / rightDouble);
		}

		public override UIntPtr ToUIntPtr()
		{
			ulong value;
			if (IntPtr.Size == 4)
			{
				value = (uint)this.storedDouble;
			}
			else
			{
				value = (ulong)this.storedDouble;
			}
			return new UIntPtr(value);
		}

		public override sbyte ToSByte()
		{
			return (sbyte)this.storedDouble;
		}

		public override ulong ToUInt64()
		{
			return (ulong)this.storedDouble;
		}

		public static IValue Multiply(IValue left, IValue right, bool checkOverflow, bool isUnsigned)
		{
			IValue leftValue = isUnsigned ? left.ToUnsignedValue() : left;
			double leftDouble = leftValue.ToDouble();
			IValue rightValue = isUnsigned ? right.ToUnsignedValue() : right;
			double rightDouble = rightValue.ToDouble();
			return new DoubleValue(leftDouble * rightDouble);
		}

		public override Type GetValueType()
		{
			return typeof(double);
		}

		public override float ToSingle()
		{
			// Narrowing can lose range; for example, 1e300 becomes float infinity.
			return (float)this.storedDouble;
		}

		public override short ToInt16()
		{
			return (short)this.storedDouble;
		}

		public static IValue Compare(IValue left, IValue right, bool isUnsigned)
		{
			IValue leftValue = isUnsigned ? left.ToUnsignedValue() : left;
			double leftDouble = leftValue.ToDouble();
			IValue rightValue = isUnsigned ? right.ToUnsignedValue() : right;
			double rightDouble = rightValue.ToDouble();
			int result;
			// If either side is NaN, both == and > are false, so NaN against 1.0 yields
			// CompareLess.
			if (leftDouble == rightDouble)
			{
				result = CompareEqual;
			}
			else if (leftDouble > rightDouble)
			{
				result = CompareGreater;
			}
			else
			{
				result = CompareLess;
			}
			return new Int32Value(result);
		}

		public override long ToInt64()
		{
			return (long)this.storedDouble;
		}

		public static IValue Subtract(IValue left, IValue right, bool checkOverflow, bool isUnsigned)
		{
			IValue leftValue = isUnsigned ? left.ToUnsignedValue() : left;
			double leftDouble = leftValue.ToDouble();
			IValue rightValue = isUnsigned ? right.ToUnsignedValue() : right;
			double rightDouble = rightValue.ToDouble();
			return new DoubleValue(leftDouble - rightDouble);
		}

		public override IValue Resolve()
		{
			return new DoubleValue(this.storedDouble);
		}

		public override void SetValue(object value)
		{
			// Unboxing needs a boxed double exactly; a boxed int throws InvalidCastException.
			this.storedDouble = (double)value;
		}

	}

	private sealed class StringValue : ValueBase
	{

		private string storedString;

		public override object GetBoxedValue()
		{
			return this.storedString;
		}

		public override bool AsBoolean()
		{
			// True for any non-null reference, whatever its content.
			return this.storedString != null;
		}

		public override void SetValue(object value)
		{
			string text;
			if (value != null)
			{
				// Non-null objects are turned into text, so a boxed 42 becomes "42"; null stays
				// null.
				text = Convert.ToString(value);
			}
			else
			{
				text = null;
			}
			this.storedString = text;
		}

		public override IValue Resolve()
		{
			return new StringValue(this.storedString);
		}

		public override TypeCode GetTypeCode()
		{
			// Reports TypeCode.Object rather than TypeCode.String.
			return TypeCode.Object;
		}

		public override string ToString()
		{
			// Can return null when no string is held.
			return this.storedString;
		}

		public override Type GetValueType()
		{
			return typeof(string);
		}

		public StringValue(string value)
		{
			this.storedString = value;
		}
	}

	private sealed class Int16Value : IValue
	{
		private short storedInt16;

		public override object GetBoxedValue()
		{
			return this.storedInt16;
		}

		public override Type GetValueType()
		{
			return typeof(short);
		}

		public override ValueBase ToTypedValue()
		{
			// Widening keeps the sign, so -5 stays -5 as an Int32Value.
			return new Int32Value(this.ToInt32());
		}

		public override int ToInt32()
		{
			return this.storedInt16;
		}

		public override byte ToByte()
		{
			// Keeps only the low 8 bits: 300 becomes 44.
			return (byte)this.storedInt16;
		}

		public override short ToInt16()
		{
			return this.storedInt16;
		}

		public override void SetValue(object value)
		{
			// Convert.ToInt16 throws OverflowException for values such as 40000, and rounds
			// fractional inputs instead of truncating them.
			this.storedInt16 = Convert.ToInt16(value);
		}

		public override sbyte ToSByte()
		{
			return (sbyte)this.storedInt16;
		}

		public override uint ToUInt32()
		{
			// Sign-extends, so -1 becomes 4294967295.
			return (uint)this.storedInt16;
		}

		public override IValue Resolve()
		{
			return new Int16Value(this.storedInt16);
		}

		public override ushort AsUInt16()
		{
			return (ushort)this.storedInt16;
		}

		public Int16Value(short value)
		{
			this.storedInt16 = value;
		}
	}

	private sealed class UInt16Value : IValue
	{
		private ushort storedUInt16;

		public override ValueBase ToTypedValue()
		{
			return new Int32Value(this.ToInt32());
		}

		public override Type GetValueType()
		{
			return typeof(ushort);
		}

		public override short ToInt16()
		{
			// Reinterprets the bits, so 65535 becomes -1.
			return (short)this.storedUInt16;
		}

		public override void SetValue(object value)
		{
			this.storedUInt16 = Convert.ToUInt16(value);
		}

		public override ushort AsUInt16()
		{
			return this.storedUInt16;
		}

		public override uint ToUInt32()
		{
			return this.storedUInt16;
		}

		public override object GetBoxedValue()
		{
			return this.storedUInt16;
		}

		public override sbyte ToSByte()
		{
			return (sbyte)this.storedUInt16;
		}

		public override IValue Resolve()
		{
			return new UInt16Value(this.storedUInt16);
		}

		public override int ToInt32()
		{
			// Zero-extends, so 65535 stays 65535.
			return this.storedUInt16;
		}

		public override byte ToByte()
		{
			return (byte)this.storedUInt16;
		}

		public UInt16Value(ushort value)
		{
			this.storedUInt16 = value;
		}
	}

	private sealed partial class BoolValue : IValue
	{

		private bool storedBoolean;

		public override void SetValue(object value)
		{
			// Convert.ToBoolean treats nonzero numbers as true and parses strings such as "True".
			this.storedBoolean = Convert.ToBoolean(value);
		}

		public override ValueBase ToTypedValue()
		{
			return new Int32Value(this.ToInt32());
		}

		public override int ToInt32()
		{
			// Gives 1 or 0, which ToTypedValue wraps as an Int32Value.
			return this.storedBoolean ? 1 : 0;
		}

		public override Type GetValueType()
		{
			return typeof(bool);
		}

		public override IValue Resolve()
		{
			return new BoolValue(this.storedBoolean);
		}

		public override object GetBoxedValue()
		{
			return this.storedBoolean;
		}
	}

	private sealed class CharValue : IValue
	{
		private char storedChar;

		public override uint ToUInt32()
		{
			return this.storedChar;
		}

		public override ValueBase ToTypedValue()
		{
			return new Int32Value(this.ToInt32());
		}

		public override byte ToByte()
		{
			return (byte)this.storedChar;
		}

		public override object GetBoxedValue()
		{
			return this.storedChar;
		}

		public override sbyte ToSByte()
		{
			// Keeps the low 8 bits as signed, so a code unit of 200 becomes -56.
			return (sbyte)this.storedChar;
		}

		public override short ToInt16()
		{
			return (short)this.storedChar;
		}

		public override ushort AsUInt16()
		{
			return this.storedChar;
		}

		public override IValue Resolve()
		{
			return new CharValue(this.storedChar);
		}

		public override void SetValue(object value)
		{
			this.storedChar = Convert.ToChar(value);
		}

		public override int ToInt32()
		{
			// Returns the UTF-16 code unit as a non-negative int.
			return this.storedChar;
		}

		public CharValue(char value)
		{
			this.storedChar = value;
		}
	}

	private sealed partial class ByteValue : IValue
	{
		private byte storedByte;

		public override uint ToUInt32()
		{
			return this.storedByte;
		}

		public override sbyte ToSByte()
		{
			// Bytes above 127 wrap negative: 200 becomes -56.
			return (sbyte)this.storedByte;
		}

		public override IValue Resolve()
		{
			return new ByteValue(this.storedByte);
		}

		public override int ToInt32()
		{
			return this.storedByte;
		}

		public override ushort AsUInt16()
		{
			return this.storedByte;
		}

		public override void SetValue(object value)
		{
			// Convert.ToByte throws OverflowException for out-of-range input such as 256.
			this.storedByte = Convert.ToByte(value);
		}

		public override short ToInt16()
		{
			return this.storedByte;
		}

		public override byte ToByte()
		{
			return this.storedByte;
		}

		public override object GetBoxedValue()
		{
			return this.storedByte;
		}

		public override ValueBase ToTypedValue()
		{
			return new Int32Value(this.ToInt32());
		}
	}

	private sealed partial class SByteValue : IValue
	{
		private sbyte sbyteValue;

		public override object GetBoxedValue()
		{
			return this.sbyteValue;
		}

		public override IValue Resolve()
		{
			return new SByteValue(this.sbyteValue);
		}

		public override byte ToByte()
		{
			// -1 reinterprets as 255.
			return (byte)this.sbyteValue;
		}

		public override int ToInt32()
		{
			return this.sbyteValue;
		}

		public override sbyte ToSByte()
		{
			return this.sbyteValue;
		}

		public override ushort AsUInt16()
		{
			// Sign-extends before the unsigned view, so -1 becomes 65535.
			return (ushort)this.sbyteValue;
		}

		public override uint ToUInt32()
		{
			// Sign-extends, so -1 becomes 4294967295.
			return (uint)this.sbyteValue;
		}

		public override short ToInt16()
		{
			return this.sbyteValue;
		}
	}
}
