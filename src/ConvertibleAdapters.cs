/*
 * Wraps 64-bit integers and single-precision floats behind IValue, so arithmetic, comparison and
 * conversion can run with signedness chosen on each call. Each static operator reads its operands
 * through IValue conversions (ToInt64, ToUInt64 or ToSingle), computes, and wraps the result in a
 * new value object. Compare returns an Int32Value holding one of three flag constants. The
 * isUnsigned flag decides whether the same 64 bits are read as signed or unsigned, and ConvertTo
 * uses checked casts so values out of range throw OverflowException.
 */
using System;

public partial class ConvertibleAdapters
{
	/// <summary>
	/// Every Compare result is exactly one of these three values, each a distinct single bit.
	/// </summary>
	private const int CompareLess = 4;
	private const int CompareEqual = 8;
	private const int CompareGreater = 32;

	private sealed partial class Int64Value : ValueBase
	{
		/// <summary>
		/// Equality is tested first, so the later &lt;= acts as a strict less-than. Signedness
		/// changes the answer: a stored -1 compared with 1 gives CompareLess when signed, but read
		/// unsigned it is ulong.MaxValue and gives CompareGreater.
		/// </summary>
		public static IValue Compare(IValue left, IValue right, bool isUnsigned)
		{
			int result;
			if (isUnsigned)
			{
				ulong leftValue = left.ToUInt64();
				ulong rightValue = right.ToUInt64();
				if (leftValue == rightValue)
				{
					result = CompareEqual;
				}
				else
				{
					result = leftValue <= rightValue ? CompareLess : CompareGreater;
				}
			}
			else
			{
				long leftValue = left.ToInt64();
				long rightValue = right.ToInt64();
				if (leftValue == rightValue)
				{
					result = CompareEqual;
				}
				else
				{
					result = leftValue <= rightValue ? CompareLess : CompareGreater;
				}
			}
			return new Int32Value(result);
		}

		public override byte ToByte()
		{
			return (byte)longValue;
		}

		/// <summary>
		/// The unsigned path divides the reinterpreted bits and casts back. For example, -2 / 2
		/// gives long.MaxValue unsigned but -1 signed. A zero divisor throws DivideByZeroException
		/// on either path.
		/// </summary>
		public static IValue Divide(IValue left, IValue right, bool isUnsigned)
		{
			long result;
			if (isUnsigned)
			{
				result = (long)(left.ToUInt64() / right.ToUInt64());
			}
			else
			{
				result = left.ToInt64() / right.ToInt64();
			}
			return new Int64Value(result);
		}

		public override bool AsBoolean()
		{
			return longValue != 0;
		}

		public override TypeCode GetTypeCode()
		{
			return TypeCode.Int64;
		}

		public static IValue BitwiseNot(IValue value)
		{
			return new Int64Value(~value.ToInt64());
		}

		/// <summary>
		/// Follows the same signed or unsigned split as Divide, and a zero divisor throws.
		/// </summary>
		public static IValue Remainder(IValue left, IValue right, bool isUnsigned)
		{
			if (isUnsigned)
			{
				return new Int64Value((long)(left.ToUInt64() % right.ToUInt64()));
			}
			return new Int64Value(left.ToInt64() % right.ToInt64());
		}

		/// <summary>
		/// Goes through ToIntPtr, so a 32-bit process builds the pointer from the low 32 bits only.
		/// </summary>
		public override unsafe void* ToPointer()
		{
			return ToIntPtr().ToPointer();
		}

		public static IValue Negate(IValue value)
		{
			return new Int64Value(-value.ToInt64());
		}

		/// <summary>
		/// With checkOverflow, unsigned 1 - 2 throws OverflowException. Without it, the result
		/// wraps to ulong.MaxValue, and the outer cast stores that as -1.
		/// </summary>
		public static IValue Subtract(IValue left, IValue right, bool checkOverflow, bool isUnsigned)
		{
			long result;
			if (isUnsigned)
			{
				ulong leftValue = left.ToUInt64();
				ulong rightValue = right.ToUInt64();
				result = (long)(checkOverflow ? checked(leftValue - rightValue) : leftValue - rightValue);
			}
			else
			{
				long leftValue = left.ToInt64();
				long rightValue = right.ToInt64();
				result = checkOverflow ? checked(leftValue - rightValue) : leftValue - rightValue;
			}
			return new Int64Value(result);
		}

		public static IValue And(IValue left, IValue right)
		{
			return new Int64Value(left.ToInt64() & right.ToInt64());
		}

		public override object GetBoxedValue()
		{
			return longValue;
		}

		public override int ToInt32()
		{
			return (int)longValue;
		}

		/// <summary>
		/// IntPtr and UIntPtr are checked before the TypeCode switch because Type.GetTypeCode
		/// reports them as Object. For Int64, a stored -1 throws when unsigned and is returned as
		/// -1 when signed. For UInt64 it is the reverse: -1 throws when signed and gives
		/// ulong.MaxValue when unsigned. Any target not listed throws ArgumentException.
		/// </summary>
		public override object ConvertTo(Type type, bool isUnsigned)
		{
			if (type == typeof(IntPtr))
			{
				// On a 32-bit process, the IntPtr constructor throws for values outside the int
				// range.
				return new IntPtr(isUnsigned ? checked((long)(ulong)longValue) : longValue);
			}
			if (type == typeof(UIntPtr))
			{
				return new UIntPtr(isUnsigned ? (ulong)longValue : checked((ulong)longValue));
			}
			switch (Type.GetTypeCode(type))
			{
			case TypeCode.SByte:
				return isUnsigned ? checked((sbyte)(ulong)longValue) : checked((sbyte)longValue);
			case TypeCode.Byte:
				return isUnsigned ? checked((byte)(ulong)longValue) : checked((byte)longValue);
			case TypeCode.Int16:
				return isUnsigned ? checked((short)(ulong)longValue) : checked((short)longValue);
			case TypeCode.UInt16:
				return isUnsigned ? checked((ushort)(uint)longValue) : checked((ushort)longValue);
			case TypeCode.Int32:
				return isUnsigned ? checked((int)(ulong)longValue) : checked((int)longValue);
			case TypeCode.UInt32:
				return isUnsigned ? checked((uint)(ulong)longValue) : checked((uint)longValue);
			case TypeCode.Int64:
				return isUnsigned ? checked((long)(ulong)longValue) : longValue;
			case TypeCode.UInt64:
				return isUnsigned ? (ulong)longValue : checked((ulong)longValue);
			case TypeCode.Double:
				return isUnsigned ? (double)(ulong)longValue : (double)longValue;
			default:
				throw new ArgumentException();
			}
		}

		public static IValue Or(IValue left, IValue right)
		{
			return new Int64Value(left.ToInt64() | right.ToInt64());
		}

		public override char ToChar()
		{
			return (char)longValue;
		}

		/// <summary>
		/// Only the low 6 bits of the count are used, so a count of 64 leaves the value unchanged
		/// and 65 shifts by 1.
		/// </summary>
		public static IValue ShiftLeft(IValue left, IValue right)
		{
			long value = left.ToInt64();
			int count = right.ToInt32();
			return new Int64Value(value << (count & 63));
		}

		/// <summary>
		/// Overflow checking applies only when checkOverflow is set. For example, unsigned 2^32 *
		/// 2^32 then throws, while without the check it wraps to 0.
		/// </summary>
		public static IValue Multiply(IValue left, IValue right, bool checkOverflow, bool isUnsigned)
		{
			long result;
			if (isUnsigned)
			{
				ulong leftValue = left.ToUInt64();
				ulong rightValue = right.ToUInt64();
				result = (long)(checkOverflow ? checked(leftValue * rightValue) : leftValue * rightValue);
			}
			else
			{
				long leftValue = left.ToInt64();
				long rightValue = right.ToInt64();
				result = checkOverflow ? checked(leftValue * rightValue) : leftValue * rightValue;
			}
			return new Int64Value(result);
		}

		public override short ToInt16()
		{
			return (short)longValue;
		}

		/// <summary>
		/// On a 32-bit process the value is cut to its low 32 bits first, so 0x1_0000_0001 becomes
		/// 1 and the constructor does not throw.
		/// </summary>
		public override IntPtr ToIntPtr()
		{
			long value;
			if (IntPtr.Size != 4)
			{
				value = longValue;
			}
			else
			{
				value = (int)longValue;
			}
			return new IntPtr(value);
		}

		public override double ToDouble()
		{
			return longValue;
		}

		public override float ToSingle()
		{
			return longValue;
		}

		public override ulong ToUInt64()
		{
			return (ulong)longValue;
		}

		public override ushort AsUInt16()
		{
			return (ushort)longValue;
		}

		public override uint ToUInt32()
		{
			return (uint)longValue;
		}

		/// <summary>
		/// Convert.ToInt64 throws for objects that cannot be converted or are out of range, and
		/// yields 0 for null.
		/// </summary>
		public override void SetValue(object value)
		{
			longValue = Convert.ToInt64(value);
		}

		public override long ToInt64()
		{
			return longValue;
		}

		/// <summary>
		/// With checkOverflow on the unsigned path, ulong.MaxValue + 1 throws. Without the check it
		/// wraps to 0.
		/// </summary>
		public static IValue Add(IValue left, IValue right, bool checkOverflow, bool isUnsigned)
		{
			long result;
			if (isUnsigned)
			{
				ulong leftValue = left.ToUInt64();
				ulong rightValue = right.ToUInt64();
				result = (long)(checkOverflow ? checked(leftValue + rightValue) : leftValue + rightValue);
			}
			else
			{
				long leftValue = left.ToInt64();
				long rightValue = right.ToInt64();
				result = checkOverflow ? checked(leftValue + rightValue) : leftValue + rightValue;
			}
			return new Int64Value(result);
		}

		public override Type GetValueType()
		{
			return typeof(long);
		}

		/// <summary>
		/// Reinterprets the bits without range checking, so -1 becomes ulong.MaxValue.
		/// </summary>
		public override IValue ToUnsignedValue()
		{
			return new UInt64Value((ulong)longValue);
		}

		public Int64Value(long value)
		{
			longValue = value;
		}
	}

	private sealed partial class SingleValue : ValueBase
	{
		private float singleValue;

		/// <summary>
		/// With isUnsigned, each operand is converted through ToUnsignedValue before ToSingle, so
		/// an Int64Value of -1 compares as about 1.8e19. If either side is NaN, both the equality
		/// test and the &gt; test fail, and the result is CompareLess.
		/// </summary>
		public static IValue Compare(IValue left, IValue right, bool isUnsigned)
		{
			IValue leftOperand = isUnsigned ? left.ToUnsignedValue() : left;
			float leftValue = leftOperand.ToSingle();
			IValue rightOperand = isUnsigned ? right.ToUnsignedValue() : right;
			float rightValue = rightOperand.ToSingle();
			int result;
			if (leftValue == rightValue)
			{
				result = CompareEqual;
			}
			else
			{
				result = leftValue > rightValue ? CompareGreater : CompareLess;
			}
			return new Int32Value(result);
		}

		public override short ToInt16()
		{
			return (short)singleValue;
		}

		/// <summary>
		/// Floats ignore checkOverflow, and overflow produces infinity instead of throwing.
		/// </summary>
		public static IValue Multiply(IValue left, IValue right, bool checkOverflow, bool isUnsigned)
		{
			IValue leftOperand = isUnsigned ? left.ToUnsignedValue() : left;
			float leftValue = leftOperand.ToSingle();
			IValue rightOperand = isUnsigned ? right.ToUnsignedValue() : right;
			float rightValue = rightOperand.ToSingle();
			return new SingleValue(leftValue * rightValue);
		}

		public override double ToDouble()
		{
			return singleValue;
		}

		/// <summary>
		/// Returns a separate object holding the same value, so a later SetValue on one does not
		/// change the other.
		/// </summary>
		public override IValue Resolve()
		{
			return new SingleValue(singleValue);
		}

		public static IValue Negate(IValue value)
		{
			return new SingleValue(-value.ToSingle());
		}

		public override int ToInt32()
		{
			return (int)singleValue;
		}

		/// <summary>
		/// Float division by zero yields infinity or NaN instead of throwing.
		/// </summary>
		public static IValue Divide(IValue left, IValue right, bool isUnsigned)
		{
			IValue leftOperand = isUnsigned ? left.ToUnsignedValue() : left;
			float leftValue = leftOperand.ToSingle();
			IValue rightOperand = isUnsigned ? right.ToUnsignedValue() : right;
			float rightValue = rightOperand.ToSingle();
			return new SingleValue(leftValue / rightValue);
		}

		public override long ToInt64()
		{
			return (long)singleValue;
		}

		public override void SetValue(object value)
		{
			singleValue = Convert.ToSingle(value);
		}

		public override byte ToByte()
		{
			return (byte)singleValue;
		}

		/// <summary>
		/// The float is truncated toward zero, and on a 32-bit process it is narrowed to int before
		/// IntPtr is built.
		/// </summary>
		public override IntPtr ToIntPtr()
		{
			long value;
			if (IntPtr.Size != 4)
			{
				value = (long)singleValue;
			}
			else
			{
				value = (int)singleValue;
			}
			return new IntPtr(value);
		}

		public override uint ToUInt32()
		{
			return (uint)singleValue;
		}

		public override object GetBoxedValue()
		{
			return singleValue;
		}

		/// <summary>
		/// Converts through ushort first, so the char receives the truncated 16-bit integer part.
		/// </summary>
		public override char ToChar()
		{
			return (char)(ushort)singleValue;
		}

		public override ulong ToUInt64()
		{
			return (ulong)singleValue;
		}

		public override ushort AsUInt16()
		{
			return (ushort)singleValue;
		}

		public override TypeCode GetTypeCode()
		{
			return TypeCode.Single;
		}

		public override sbyte ToSByte()
		{
			return (sbyte)singleValue;
		}
	}
}
