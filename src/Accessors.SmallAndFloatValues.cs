using System;

public partial class Accessors
{
	private sealed partial class SingleValue : AccessorBase
	{
		public override object ChangeType(Type type, bool unsigned)
		{
			if (type == typeof(IntPtr))
			{
				// The checked cast to long rejects values outside the 64-bit range even before the
				// IntPtr constructor sees them.
				return new IntPtr(checked((long)floatValue));
			}
			if (type == typeof(UIntPtr))
			{
				return new UIntPtr(checked((ulong)floatValue));
			}
			// Only the type codes listed below are handled; any other target, including Single
			// and Double, falls through to ArgumentException.
			switch (Type.GetTypeCode(type))
			{
				case TypeCode.SByte:
					if (!unsigned)
					{
						return checked((sbyte)floatValue);
					}
					// The inner uint cast is also checked, so negatives throw in unsigned mode:
					// -1.0 fails at the uint step, while 100.0 yields 100 and 200.0 fails at the
					// sbyte step.
					return checked((sbyte)(uint)floatValue);
				case TypeCode.Byte:
					return checked((byte)floatValue);
				case TypeCode.Int16:
					if (!unsigned)
					{
						return checked((short)floatValue);
					}
					// Same two-step path as SByte: 40000.0 passes the uint step but overflows
					// short and throws.
					return checked((short)(uint)floatValue);
				case TypeCode.UInt16:
					return checked((ushort)floatValue);
				case TypeCode.Int32:
					return checked((int)floatValue);
				case TypeCode.UInt32:
					return checked((uint)floatValue);
				case TypeCode.Int64:
					return checked((long)floatValue);
				case TypeCode.UInt64:
					return checked((ulong)floatValue);
			}
			throw new ArgumentException();
		}

		public override long ToInt64()
		{
			return (long)floatValue;
		}

		public override uint AsUInt32()
		{
			return (uint)floatValue;
		}

		public override TypeCode GetTypeCode()
		{
			return TypeCode.Single;
		}

		public override ulong AsUInt64()
		{
			return (ulong)floatValue;
		}

		public static StackValue Multiply(StackValue left, StackValue right, bool overflow, bool unsigned)
		{
			// Operands are widened to float, which has a 24-bit mantissa, so large integers round:
			// 16777217 becomes 16777216.
			float x = (unsigned ? left.ToUnsigned() : left).ToSingle();
			float y = (unsigned ? right.ToUnsigned() : right).ToSingle();
			return new SingleValue(x * y);
		}

		public override bool ToBoolean()
		{
			// Any nonzero value gives true, and so does NaN, since NaN never equals zero.
			return Convert.ToBoolean(floatValue);
		}

		public override char ToChar()
		{
			// Goes through ushort because char spans the same 16-bit range: 65.0 gives 'A'.
			return (char)(ushort)floatValue;
		}

		public override sbyte ToSByte()
		{
			return (sbyte)this.floatValue;
		}

		public static StackValue Subtract(StackValue left, StackValue right, bool overflow, bool unsigned)
		{
			float x = (unsigned ? left.ToUnsigned() : left).ToSingle();
			float y = (unsigned ? right.ToUnsigned() : right).ToSingle();
			return new SingleValue(x - y);
		}

		public static StackValue Negate(StackValue value)
		{
			return new SingleValue(-value.ToSingle());
		}

		public override object ToObject()
		{
			return floatValue;
		}

		public override UIntPtr ToUIntPtr()
		{
			ulong result;
			// A 4-byte pointer narrows through uint so the value fits the 32-bit UIntPtr, and
			// wider pointers keep the full ulong.
			if (IntPtr.Size != 4)
			{
				result = (ulong)floatValue;
			}
			else
			{
				result = (uint)floatValue;
			}
			return new UIntPtr(result);
		}

		public static StackValue Divide(StackValue left, StackValue right, bool unsigned)
		{
			float x = (unsigned ? left.ToUnsigned() : left).ToSingle();
			float y = (unsigned ? right.ToUnsigned() : right).ToSingle();
			// Float division never throws: 1/0 gives positive infinity and 0/0 gives NaN.
			return new SingleValue(x / y);
		}

		public override double ToDouble()
		{
			// Widening float to double is exact, so no rounding happens here.
			return this.floatValue;
		}

		public override short ToInt16()
		{
			return (short)floatValue;
		}

		public override float ToSingle()
		{
			return floatValue;
		}

		public override int ToInt32()
		{
			return (int)floatValue;
		}
	}

	private sealed class DoubleValue : AccessorBase
	{
		/// <summary>
		/// The stored value; Assign replaces it in place, so Copy is needed to get an independent
		/// holder.
		/// </summary>
		private double doubleValue;

		public override short ToInt16()
		{
			return (short)doubleValue;
		}

		/// <summary>
		/// Yields 4 when equal, 16 when left is greater, and 64 otherwise. Any NaN makes both tests
		/// false and lands on 64; for example, 2 against 1 gives 16.
		/// </summary>
		public static StackValue Compare(StackValue left, StackValue right, bool unsigned)
		{
			double x = (unsigned ? left.ToUnsigned() : left).ToDouble();
			double y = (unsigned ? right.ToUnsigned() : right).ToDouble();
			int flags;
			if (x == y)
			{
				flags = 4;
			}
			else if (x > y)
			{
				flags = 16;
			}
			else
			{
				flags = 64;
			}
			return new Int32Value(flags);
		}

		public override IntPtr ToNativeInt()
		{
			long result;
			// On a 4-byte platform the value narrows through int so the IntPtr constructor gets a
			// value that fits.
			if (IntPtr.Size != 4)
			{
				result = (long)doubleValue;
			}
			else
			{
				result = (int)doubleValue;
			}
			return new IntPtr(result);
		}

		public override sbyte ToSByte()
		{
			return (sbyte)doubleValue;
		}

		public override StackValue Copy()
		{
			return new DoubleValue(doubleValue);
		}

		public override ulong AsUInt64()
		{
			return (ulong)doubleValue;
		}

		public static StackValue Negate(StackValue value)
		{
			return new DoubleValue(-value.ToDouble());
		}

		public override TypeCode GetTypeCode()
		{
			return TypeCode.Double;
		}

		public override uint AsUInt32()
		{
			return (uint)doubleValue;
		}

		public override UIntPtr ToUIntPtr()
		{
			ulong result;
			if (IntPtr.Size != 4)
			{
				result = (ulong)doubleValue;
			}
			else
			{
				result = (uint)doubleValue;
			}
			return new UIntPtr(result);
		}

		public override object ToObject()
		{
			return doubleValue;
		}

		public override float ToSingle()
		{
			// Narrowing can round, and magnitudes past float range become infinity: 1e300 turns
			// into positive infinity.
			return (float)ToDouble();
		}

		public static StackValue Multiply(StackValue left, StackValue right, bool overflow, bool unsigned)
		{
			double x = (unsigned ? left.ToUnsigned() : left).ToDouble();
			double y = (unsigned ? right.ToUnsigned() : right).ToDouble();
			return new DoubleValue(x * y);
		}

		public override bool ToBoolean()
		{
			return Convert.ToBoolean(doubleValue);
		}

		public static StackValue Divide(StackValue left, StackValue right, bool unsigned)
		{
			double x = (unsigned ? left.ToUnsigned() : left).ToDouble();
			double y = (unsigned ? right.ToUnsigned() : right).ToDouble();
			return new DoubleValue(x / y);
		}

		public override double ToDouble()
		{
			return doubleValue;
		}

		public override Type GetValueType()
		{
			return typeof(double);
		}

		public override int ToInt32()
		{
			return (int)this.doubleValue;
		}

		public override void Assign(object value)
		{
			// This is an unbox, so the argument must be a boxed double; a boxed int throws
			// InvalidCastException.
			doubleValue = (double)value;
		}

		public static StackValue Add(StackValue left, StackValue right, bool overflow, bool unsigned)
		{
			double x = (unsigned ? left.ToUnsigned() : left).ToDouble();
			double y = (unsigned ? right.ToUnsigned() : right).ToDouble();
			return new DoubleValue(x + y);
		}

		public override ushort ToUInt16()
		{
			return (ushort)doubleValue;
		}

		public override byte ToByte()
		{
			return (byte)doubleValue;
		}

		public override char ToChar()
		{
			return (char)(ushort)doubleValue;
		}

		public static StackValue Subtract(StackValue left, StackValue right, bool overflow, bool unsigned)
		{
			double x = (unsigned ? left.ToUnsigned() : left).ToDouble();
			double y = (unsigned ? right.ToUnsigned() : right).ToDouble();
			return new DoubleValue(x - y);
		}

		public override long ToInt64()
		{
			return (long)this.doubleValue;
		}

		public DoubleValue(double value)
		{
			this.doubleValue = value;
		}
	}

	private sealed class StringValue : AccessorBase
	{
		/// <summary>
		/// May be null; ToBoolean reports that case as false.
		/// </summary>
		private string text;

		public override object ToObject()
		{
			return text;
		}

		public override StackValue Copy()
		{
			return new StringValue(text);
		}

		public override TypeCode GetTypeCode()
		{
			// Reports Object rather than String, so callers switching on the type code treat
			// strings as general objects.
			return TypeCode.Object;
		}

		public override string ToString()
		{
			return text;
		}

		public override void Assign(object value)
		{
			// Null stays null instead of becoming an empty string, and other values go through
			// Convert.ToString, so 5 becomes "5".
			text = value == null ? null : Convert.ToString(value);
		}

		public override Type GetValueType()
		{
			return typeof(string);
		}

		public override bool ToBoolean()
		{
			// Only null is false, so an empty string still reads as true.
			return text != null;
		}

		public StringValue(string value)
		{
			this.text = value;
		}
	}

	private sealed class Int16Value : StackValue
	{
		private short shortValue;

		public override ushort ToUInt16()
		{
			return (ushort)shortValue;
		}

		public override int ToInt32()
		{
			return shortValue;
		}

		public override AccessorBase ToObjectValue()
		{
			// Widens with sign extension, so -1 stays -1 in the 32-bit holder.
			return new Int32Value(this.ToInt32());
		}

		public override object ToObject()
		{
			return this.shortValue;
		}

		public override uint AsUInt32()
		{
			// The cast keeps the sign bits: -1 reads as 4294967295.
			return (uint)shortValue;
		}

		public override short ToInt16()
		{
			return shortValue;
		}

		public override StackValue Copy()
		{
			return new Int16Value(shortValue);
		}

		public override void Assign(object value)
		{
			// Convert.ToInt16 range-checks, so 40000 throws OverflowException instead of wrapping.
			shortValue = Convert.ToInt16(value);
		}

		public override sbyte ToSByte()
		{
			// Keeps only the low 8 bits: 300 becomes 44.
			return (sbyte)this.shortValue;
		}

		public override byte ToByte()
		{
			return (byte)shortValue;
		}

		public Int16Value(short value)
		{
			this.shortValue = value;
		}
	}

	private sealed class UInt16Value : StackValue
	{
		private ushort ushortValue;

		public override object ToObject()
		{
			return ushortValue;
		}

		public override int ToInt32()
		{
			return ushortValue;
		}

		public override uint AsUInt32()
		{
			return ushortValue;
		}

		public override StackValue Copy()
		{
			return new UInt16Value(ushortValue);
		}

		public override byte ToByte()
		{
			return (byte)this.ushortValue;
		}

		public override sbyte ToSByte()
		{
			// The low byte is read as signed: 200 becomes -56.
			return (sbyte)ushortValue;
		}

		public override ushort ToUInt16()
		{
			return ushortValue;
		}

		public override void Assign(object value)
		{
			// Convert.ToUInt16 rejects negatives and values above 65535 with OverflowException.
			ushortValue = Convert.ToUInt16(value);
		}

		public override AccessorBase ToObjectValue()
		{
			return new Int32Value(this.ToInt32());
		}

		public override short ToInt16()
		{
			// Values above 32767 wrap: 65535 becomes -1.
			return (short)this.ushortValue;
		}

		public UInt16Value(ushort value)
		{
			this.ushortValue = value;
		}
	}

	private sealed partial class BooleanValue : StackValue
	{
		private bool boolValue;

		public override AccessorBase ToObjectValue()
		{
			// The 32-bit form is always 0 or 1, taken from ToInt32.
			return new Int32Value(this.ToInt32());
		}

		public override StackValue Copy()
		{
			return new BooleanValue(boolValue);
		}

		public override void Assign(object value)
		{
			// Uses Convert.ToBoolean, so numbers give true when nonzero and strings must read
			// "True" or "False".
			boolValue = Convert.ToBoolean(value);
		}

		public override int ToInt32()
		{
			if (!boolValue)
			{
				return 0;
			}
			return 1;
		}

		public override object ToObject()
		{
			return boolValue;
		}
	}

	private sealed class CharValue : StackValue
	{
		private char charValue;

		public override AccessorBase ToObjectValue()
		{
			return new Int32Value(this.ToInt32());
		}

		public override void Assign(object value)
		{
			// Convert.ToChar range-checks numbers and needs a one-character string, otherwise it
			// throws.
			charValue = Convert.ToChar(value);
		}

		public override object ToObject()
		{
			return this.charValue;
		}

		public override int ToInt32()
		{
			return charValue;
		}

		public override byte ToByte()
		{
			return (byte)charValue;
		}

		public override sbyte ToSByte()
		{
			// Code points above 127 wrap: 233 becomes -23.
			return (sbyte)charValue;
		}

		public override uint AsUInt32()
		{
			return charValue;
		}

		public override StackValue Copy()
		{
			return new CharValue(charValue);
		}

		public override ushort ToUInt16()
		{
			return this.charValue;
		}

		public override short ToInt16()
		{
			return (short)charValue;
		}

		public CharValue(char value)
		{
			this.charValue = value;
		}
	}

	private sealed partial class ByteValue : StackValue
	{
		private byte byteValue;

		public override short ToInt16()
		{
			// Widening zero-extends, so 255 stays 255 rather than turning negative.
			return byteValue;
		}

		public override ushort ToUInt16()
		{
			return byteValue;
		}

		public override uint AsUInt32()
		{
			return byteValue;
		}
	}
}
