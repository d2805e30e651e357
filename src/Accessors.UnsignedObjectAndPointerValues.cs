/*
 * Wraps unsigned integers, object references and unmanaged pointers as operands that convert to
 * other numeric types and support pointer arithmetic and comparison. UInt32Box and UInt64Box each
 * hold one integer and narrow it with casts that, in the default unchecked context, keep only the
 * low bits. PointerValue keeps the boxed pointer object together with an integer box of its
 * address, which SetRawValue rebuilds, and forwards its numeric conversions to that integer box.
 * The static pointer helpers compute on integers at the width of the running process, then box the
 * result again as a pointer of the same native type. Comparisons return an Int32Value: 16 when the
 * operands are equal, otherwise 8 or 2 depending on order.
 */
using System;
using System.Reflection;

public partial class Accessors
{
	private sealed partial class UInt32Box : Operand
	{
		public override uint ToUInt32()
		{
			return this.uint32Value;
		}

		public override object GetRawValue()
		{
			return this.uint32Value;
		}

		public override sbyte ToSByte()
		{
			return (sbyte)this.uint32Value;
		}

		public override short ToInt16()
		{
			return (short)this.uint32Value;
		}

		public override ushort ToUInt16()
		{
			return (ushort)this.uint32Value;
		}

		public override int ToInt32()
		{
			// The bits are reinterpreted, not range-checked: 4294967295 becomes -1.
			return (int)this.uint32Value;
		}

		public override void SetRawValue(object value)
		{
			// Convert.ToUInt32 throws OverflowException for negative or oversized numbers and
			// FormatException for unparsable strings, so the stored value never wraps here.
			this.uint32Value = Convert.ToUInt32(value);
		}

		public UInt32Box(uint value)
		{
			this.uint32Value = value;
		}
	}

	private sealed partial class UInt64Box : Operand
	{
		private ulong uint64Value;

		public override byte ToByte()
		{
			return (byte)this.uint64Value;
		}

		public override void SetRawValue(object value)
		{
			this.uint64Value = Convert.ToUInt64(value);
		}

		public override sbyte ToSByte()
		{
			return (sbyte)this.uint64Value;
		}

		public override short ToInt16()
		{
			return (short)this.uint64Value;
		}

		public override ushort ToUInt16()
		{
			return (ushort)this.uint64Value;
		}

		public override int ToInt32()
		{
			return (int)this.uint64Value;
		}

		public override object GetRawValue()
		{
			return this.uint64Value;
		}

		public override uint ToUInt32()
		{
			return (uint)this.uint64Value;
		}

		public override ulong ToUInt64()
		{
			return this.uint64Value;
		}

		public override Operand Copy()
		{
			return new UInt64Box(this.uint64Value);
		}

		public override Type GetNativeType()
		{
			return typeof(ulong);
		}

		public override long ToInt64()
		{
			// Values above long.MaxValue come out negative: 18446744073709551615 becomes -1.
			return (long)this.uint64Value;
		}

		public override Accessor ToSigned()
		{
			// The signed view keeps the same 64 bits, so ToSigned on ulong.MaxValue gives an
			// Int64Value of -1.
			return new Int64Value(this.ToInt64());
		}
	}

	private sealed class ObjectValue : Accessor
	{
		private object objectValue;

		public override bool ToBoolean()
		{
			// The only truth test is non-null, so a boxed zero or false is still true.
			return this.objectValue != null;
		}

		public override TypeCode GetTypeCode()
		{
			return TypeCode.Object;
		}

		public override Operand Copy()
		{
			return new ObjectValue(this.objectValue);
		}

		/// <summary>
		/// Compares by reference only, so two separately boxed equal numbers are unequal. Equal
		/// references, including two nulls, give 16. A null right with a non-null left gives 2.
		/// Every other case gives 8, including a null left.
		/// </summary>
		public static Operand CompareObjects(Operand left, Operand right)
		{
			object leftValue = left.GetRawValue();
			object rightValue = right.GetRawValue();
			int result;
			if (leftValue == rightValue)
			{
				result = 16;
			}
			else if (rightValue == null)
			{
				result = 2;
			}
			else
			{
				result = 8;
			}
			return new Int32Value(result);
		}

		public override void SetRawValue(object value)
		{
			this.objectValue = value;
		}

		public override object GetRawValue()
		{
			return this.objectValue;
		}

		public ObjectValue(object value)
		{
			this.objectValue = value;
		}
	}

	private sealed partial class PointerValue : Accessor
	{
		private Type valueType;

		private Operand innerBox;

		private object pointerObject;

		public override uint ToUInt32()
		{
			return this.innerBox.ToUInt32();
		}

		public override IntPtr ToIntPtr()
		{
			return this.innerBox.ToIntPtr();
		}

		public override Operand Copy()
		{
			return new PointerValue(this.pointerObject, this.valueType);
		}

		public override ulong ToUInt64()
		{
			return this.innerBox.ToUInt64();
		}

		public override float ToSingle()
		{
			return this.innerBox.ToSingle();
		}

		public override double ToDouble()
		{
			return this.innerBox.ToDouble();
		}

		public override long ToInt64()
		{
			return this.innerBox.ToInt64();
		}

		public override Type GetNativeType()
		{
			return this.valueType;
		}

		public override TypeCode GetTypeCode()
		{
			// The width follows the process pointer size, not valueType; the static helpers below
			// use this to pick 32- or 64-bit arithmetic.
			if (IntPtr.Size == 4)
			{
				return TypeCode.UInt32;
			}
			return TypeCode.UInt64;
		}

		private unsafe static Operand CreatePointerValue(object pointer)
		{
			IntPtr address;
			// A null pointer object becomes address zero instead of failing in Pointer.Unbox.
			if (pointer != null)
			{
				address = new IntPtr(Pointer.Unbox(pointer));
			}
			else
			{
				address = IntPtr.Zero;
			}
			// The inner box is signed at both widths, so on a 32-bit process an address of
			// 0x80000000 is stored as int.MinValue.
			if (IntPtr.Size == 4)
			{
				return new Int32Value(address.ToInt32());
			}
			return new Int64Value(address.ToInt64());
		}

		/// <summary>
		/// One operand must be a PointerValue, or the cast throws InvalidCastException. Its type
		/// code picks the 32- or 64-bit width, and its native type is given to the result, even
		/// when the other operand is a plain integer.
		/// </summary>
		public unsafe static Operand AddPointers(Operand left, Operand right, bool checkOverflow, bool isUnsigned)
		{
			// The result type comes from the operand that is a PointerValue, checking left first.
			PointerValue pointerBox = (left as PointerValue) ?? ((PointerValue)right);
			IntPtr address;
			if (pointerBox.GetTypeCode() == TypeCode.UInt32)
			{
				int sum;
				if (isUnsigned)
				{
					uint leftValue = left.ToUInt32();
					uint rightValue = right.ToUInt32();
					uint result;
					if (!checkOverflow)
					{
						// Unchecked wraps modulo 2^32: 0xFFFFFFF0 + 0x20 gives 0x10, while the
						// checked branch throws OverflowException.
						result = leftValue + rightValue;
					}
					else
					{
						result = checked(leftValue + rightValue);
					}
					// The unsigned sum is reinterpreted as int so the IntPtr(int) constructor can
					// take addresses above int.MaxValue without throwing.
					sum = (int)result;
				}
				else
				{
					int leftValue = left.ToInt32();
					int rightValue = right.ToInt32();
					if (!checkOverflow)
					{
						sum = leftValue + rightValue;
					}
					else
					{
						sum = checked(leftValue + rightValue);
					}
				}
				address = new IntPtr(sum);
			}
			else
			{
				long sum;
				if (isUnsigned)
				{
					ulong leftValue = left.ToUInt64();
					ulong rightValue = right.ToUInt64();
					ulong result;
					if (!checkOverflow)
					{
						result = leftValue + rightValue;
					}
					else
					{
						result = checked(leftValue + rightValue);
					}
					// The unsigned result is reinterpreted as long so it can pass to the
					// IntPtr(long) constructor.
					sum = (long)result;
				}
				else
				{
					long leftValue = left.ToInt64();
					long rightValue = right.ToInt64();
					if (!checkOverflow)
					{
						sum = leftValue + rightValue;
					}
					else
					{
						sum = checked(leftValue + rightValue);
					}
				}
				address = new IntPtr(sum);
			}
			// The integer result is boxed again as a pointer of the same native type.
			return new PointerValue(Pointer.Box(address.ToPointer(), pointerBox.GetNativeType()), pointerBox.GetNativeType());
		}

		public override unsafe void* ToPointer()
		{
			return Pointer.Unbox(this.pointerObject);
		}

		public override int ToInt32()
		{
			return this.innerBox.ToInt32();
		}

		public override short ToInt16()
		{
			return this.innerBox.ToInt16();
		}

		public override UIntPtr ToUIntPtr()
		{
			return this.innerBox.ToUIntPtr();
		}

		public override byte ToByte()
		{
			return this.innerBox.ToByte();
		}

		/// <summary>
		/// A zero address, from a null pointer object or a boxed zero pointer, is false; any other
		/// address is true.
		/// </summary>
		public override bool ToBoolean()
		{
			return this.innerBox.ToBoolean();
		}

		public override ushort ToUInt16()
		{
			return this.innerBox.ToUInt16();
		}

		public override sbyte ToSByte()
		{
			return this.innerBox.ToSByte();
		}

		public override object GetRawValue()
		{
			return this.pointerObject;
		}

		public override void SetRawValue(object value)
		{
			this.pointerObject = value;
			// The inner box must be refreshed together with pointerObject, or the numeric
			// conversions would report the old address.
			this.innerBox = PointerValue.CreatePointerValue(value);
		}

		/// <summary>
		/// Works like AddPointers. Operands are raw addresses or integers and nothing scales by
		/// element size, so two pointers 8 bytes apart give a pointer-typed value of 8, not an
		/// element count.
		/// </summary>
		public unsafe static Operand SubtractPointers(Operand left, Operand right, bool checkOverflow, bool isUnsigned)
		{
			PointerValue pointerBox = (left as PointerValue) ?? ((PointerValue)right);
			IntPtr address;
			if (pointerBox.GetTypeCode() == TypeCode.UInt32)
			{
				int difference;
				if (isUnsigned)
				{
					uint leftValue = left.ToUInt32();
					uint rightValue = right.ToUInt32();
					uint result;
					if (!checkOverflow)
					{
						// Unchecked, 0x10 - 0x20 wraps to 0xFFFFFFF0 and becomes -16 as an int;
						// the checked branch throws instead.
						result = leftValue - rightValue;
					}
					else
					{
						result = checked(leftValue - rightValue);
					}
					difference = (int)result;
				}
				else
				{
					int leftValue = left.ToInt32();
					int rightValue = right.ToInt32();
					if (!checkOverflow)
					{
						difference = leftValue - rightValue;
					}
					else
					{
						difference = checked(leftValue - rightValue);
					}
				}
				address = new IntPtr(difference);
			}
			else
			{
				long difference;
				if (isUnsigned)
				{
					ulong leftValue = left.ToUInt64();
					ulong rightValue = right.ToUInt64();
					ulong result;
					if (!checkOverflow)
					{
						result = leftValue - rightValue;
					}
					else
					{
						result = checked(leftValue - rightValue);
					}
					difference = (long)result;
				}
				else
				{
					long leftValue = left.ToInt64();
					long rightValue = right.ToInt64();
					if (!checkOverflow)
					{
						difference = leftValue - rightValue;
					}
					else
					{
						difference = checked(leftValue - rightValue);
					}
				}
				address = new IntPtr(difference);
			}
			return new PointerValue(Pointer.Box(address.ToPointer(), pointerBox.GetNativeType()), pointerBox.GetNativeType());
		}

		/// <summary>
		/// Signedness changes the order for high addresses. On a 32-bit process, 0x80000000 against
		/// 1 gives 2 as unsigned, but 8 as signed, because ToInt32 sees int.MinValue.
		/// </summary>
		public static Operand ComparePointers(Operand left, Operand right, bool isUnsigned)
		{
			PointerValue pointerBox = (left as PointerValue) ?? ((PointerValue)right);
			int result;
			if (pointerBox.GetTypeCode() == TypeCode.UInt32)
			{
				if (isUnsigned)
				{
					uint leftValue = left.ToUInt32();
					uint rightValue = right.ToUInt32();
					if (leftValue == rightValue)
					{
						result = 16;
					}
					else if (leftValue <= rightValue)
					{
						result = 8;
					}
					else
					{
						result = 2;
					}
				}
				else
				{
					int leftValue = left.ToInt32();
					int rightValue = right.ToInt32();
					if (leftValue == rightValue)
					{
						result = 16;
					}
					else if (leftValue <= rightValue)
					{
						result = 8;
					}
					else
					{
						result = 2;
					}
				}
			}
			else if (isUnsigned)
			{
				ulong leftValue = left.ToUInt64();
				ulong rightValue = right.ToUInt64();
				if (leftValue == rightValue)
				{
					result = 16;
				}
				else if (leftValue <= rightValue)
				{
					result = 8;
				}
				else
				{
					result = 2;
				}
			}
			else
			{
				long leftValue = left.ToInt64();
				long rightValue = right.ToInt64();
				if (leftValue == rightValue)
				{
					result = 16;
				}
				else if (leftValue <= rightValue)
				{
					result = 8;
				}
				else
				{
					result = 2;
				}
			}
			return new Int32Value(result);
		}

		public override object ChangeType(Type targetType, bool isUnsigned)
		{
			// Converts the integer address held in the inner box, not the boxed pointer object.
			return this.innerBox.ChangeType(targetType, isUnsigned);
		}
	}

	private sealed partial class HandleHolder : Accessor
	{
		private object referenceValue;
	}
}
