/*
 * Implements arithmetic, comparison, bitwise and conversion operations for 32-bit integer, 64-bit
 * integer and single-precision operands, each kept in a sealed accessor class around one stored
 * value. The static operation methods read both inputs through the Operand conversion methods,
 * compute in the signed or unsigned domain selected by isUnsigned, and wrap the result in a new
 * accessor instead of writing to either input. Unsigned results are reinterpreted back into the
 * signed storage type, so only the bit pattern carries the unsigned meaning. The overrides convert
 * the stored value to other primitive types with C# cast rules.
 */
#pragma warning disable 
using System;

public partial class Accessors
{
    private sealed partial class Int32Value : Accessor
    {
        /// <summary>
        /// With isUnsigned the operands are read as uint and the 32-bit result is stored as int.
        /// For example, an unchecked 1u - 2u gives 0xFFFFFFFF, which is stored as -1. With
        /// checkOverflow set, the same subtraction throws OverflowException instead of wrapping.
        /// </summary>
        public static Operand SubtractInt32(Operand left, Operand right, bool checkOverflow, bool isUnsigned)
        {
            if (isUnsigned)
            {
                uint leftValue = left.ToUInt32();
                uint rightValue = right.ToUInt32();
                uint difference = checkOverflow ? checked(leftValue - rightValue) : leftValue - rightValue;
                return new Int32Value((int)difference);
            }
            int signedLeft = left.ToInt32();
            int signedRight = right.ToInt32();
            int result = checkOverflow ? checked(signedLeft - signedRight) : signedLeft - signedRight;
            return new Int32Value(result);
        }

        public override char ToChar()
        {
            // Only the low 16 bits are kept, so 65601 (0x10041) becomes 'A'.
            return (char)int32Value;
        }

        public static Operand ComplementInt32(Operand operand)
        {
            return new Int32Value(~operand.ToInt32());
        }

        /// <summary>
        /// A zero right operand throws DivideByZeroException on both paths. The unsigned path
        /// matters for negative bit patterns: -1 % 10 gives -1 when signed, but 4294967295 % 10
        /// gives 5 when unsigned.
        /// </summary>
        public static Operand RemainderInt32(Operand left, Operand right, bool isUnsigned)
        {
            if (isUnsigned)
            {
                uint leftValue = left.ToUInt32();
                uint rightValue = right.ToUInt32();
                return new Int32Value((int)(leftValue % rightValue));
            }
            int signedLeft = left.ToInt32();
            int signedRight = right.ToInt32();
            return new Int32Value(signedLeft % signedRight);
        }

        public static Operand AddInt32(Operand left, Operand right, bool checkOverflow, bool isUnsigned)
        {
            if (isUnsigned)
            {
                uint leftValue = left.ToUInt32();
                uint rightValue = right.ToUInt32();
                uint sum = checkOverflow ? checked(leftValue + rightValue) : leftValue + rightValue;
                return new Int32Value((int)sum);
            }
            int signedLeft = left.ToInt32();
            int signedRight = right.ToInt32();
            int result = checkOverflow ? checked(signedLeft + signedRight) : signedLeft + signedRight;
            return new Int32Value(result);
        }

        public override int ToInt32()
        {
            return int32Value;
        }

        public override long ToInt64()
        {
            return int32Value;
        }

        /// <summary>
        /// Uses the same signed and unsigned scheme as SubtractInt32. With checkOverflow, 65536u *
        /// 65536u throws because the product needs 33 bits, while the unchecked form gives 0.
        /// </summary>
        public static Operand MultiplyInt32(Operand left, Operand right, bool checkOverflow, bool isUnsigned)
        {
            if (isUnsigned)
            {
                uint leftValue = left.ToUInt32();
                uint rightValue = right.ToUInt32();
                uint product = checkOverflow ? checked(leftValue * rightValue) : leftValue * rightValue;
                return new Int32Value((int)product);
            }
            int signedLeft = left.ToInt32();
            int signedRight = right.ToInt32();
            int result = checkOverflow ? checked(signedLeft * signedRight) : signedLeft * signedRight;
            return new Int32Value(result);
        }

        public override object GetRawValue()
        {
            return int32Value;
        }

        /// <summary>
        /// Reinterprets the bits rather than converting the value, so -1 becomes 4294967295.
        /// </summary>
        public override Operand ToUnsigned()
        {
            return new UInt32Box((uint)int32Value);
        }

        public override byte ToByte()
        {
            // Keeps the low 8 bits, so 300 becomes 44.
            return (byte)int32Value;
        }

        public override short ToInt16()
        {
            // Keeps the low 16 bits, so 70000 becomes 4464.
            return (short)int32Value;
        }
    }

    private sealed partial class Int64Value : Accessor
    {
        /// <summary>
        /// CompareInt64 reports its result as exactly one of these three values, wrapped in an
        /// Int32Value.
        /// </summary>
        private const int EqualFlag = 16;
        private const int LessFlag = 8;
        private const int GreaterFlag = 2;

        private long int64Value;

        public override double ToDouble()
        {
            return int64Value;
        }

        public static Operand RemainderInt64(Operand left, Operand right, bool isUnsigned)
        {
            if (isUnsigned)
            {
                ulong leftValue = left.ToUInt64();
                ulong rightValue = right.ToUInt64();
                return new Int64Value((long)(leftValue % rightValue));
            }
            long signedLeft = left.ToInt64();
            long signedRight = right.ToInt64();
            return new Int64Value(signedLeft % signedRight);
        }

        /// <summary>
        /// Equality is tested first, so the &lt;= in each branch only ever sees unequal values and
        /// acts as a strict less-than. The two domains can disagree: -1 against 1 yields LessFlag
        /// when signed, but GreaterFlag when unsigned, because -1 reads as 18446744073709551615.
        /// </summary>
        public static Operand CompareInt64(Operand left, Operand right, bool isUnsigned)
        {
            int flags;
            if (isUnsigned)
            {
                ulong leftValue = left.ToUInt64();
                ulong rightValue = right.ToUInt64();
                if (leftValue == rightValue)
                {
                    flags = EqualFlag;
                }
                else
                {
                    flags = leftValue <= rightValue ? LessFlag : GreaterFlag;
                }
            }
            else
            {
                long signedLeft = left.ToInt64();
                long signedRight = right.ToInt64();
                if (signedLeft == signedRight)
                {
                    flags = EqualFlag;
                }
                else
                {
                    flags = signedLeft <= signedRight ? LessFlag : GreaterFlag;
                }
            }
            return new Int32Value(flags);
        }

        public static Operand ComplementInt64(Operand operand)
        {
            return new Int64Value(~operand.ToInt64());
        }

        public override char ToChar()
        {
            return (char)int64Value;
        }

        /// <summary>
        /// Goes through ToNativeInt, so on a 4-byte platform the address is cut to its low 32 bits
        /// before the pointer is formed.
        /// </summary>
        public override unsafe void* ToPointer()
        {
            System.IntPtr pointer = ToNativeInt();
            return pointer.ToPointer();
        }

        public static Operand BitwiseAndInt64(Operand left, Operand right)
        {
            return new Int64Value(left.ToInt64() & right.ToInt64());
        }

        public static Operand AddInt64(Operand left, Operand right, bool checkOverflow, bool isUnsigned)
        {
            if (isUnsigned)
            {
                ulong leftValue = left.ToUInt64();
                ulong rightValue = right.ToUInt64();
                ulong sum = checkOverflow ? checked(leftValue + rightValue) : leftValue + rightValue;
                return new Int64Value((long)sum);
            }
            long signedLeft = left.ToInt64();
            long signedRight = right.ToInt64();
            long result = checkOverflow ? checked(signedLeft + signedRight) : signedLeft + signedRight;
            return new Int64Value(result);
        }

        public override void SetRawValue(object value)
        {
            // Convert.ToInt64 throws when the value cannot be converted or is out of range, for
            // example a ulong above long.MaxValue. Floating-point input is rounded to the nearest
            // integer, with ties going to the even one, so 2.5 becomes 2.
            int64Value = Convert.ToInt64(value);
        }

        public static Operand SubtractInt64(Operand left, Operand right, bool checkOverflow, bool isUnsigned)
        {
            if (isUnsigned)
            {
                ulong leftValue = left.ToUInt64();
                ulong rightValue = right.ToUInt64();
                ulong difference = checkOverflow ? checked(leftValue - rightValue) : leftValue - rightValue;
                return new Int64Value((long)difference);
            }
            long signedLeft = left.ToInt64();
            long signedRight = right.ToInt64();
            long result = checkOverflow ? checked(signedLeft - signedRight) : signedLeft - signedRight;
            return new Int64Value(result);
        }

        public static Operand BitwiseOrInt64(Operand left, Operand right)
        {
            return new Int64Value(left.ToInt64() | right.ToInt64());
        }

        public static Operand ShiftRightInt64(Operand value, Operand shift, bool isUnsigned)
        {
            // Masking with 0x3F limits the count to 0..63, so a shift of 65 acts as a shift of 1.
            int count = shift.ToInt32() & 0x3F;
            if (isUnsigned)
            {
                // The unsigned form shifts in zeros: -8 >> 1 gives 0x7FFFFFFFFFFFFFFC here, but -4
                // on the signed path, which copies the sign bit.
                return new Int64Value((long)(value.ToUInt64() >> count));
            }
            return new Int64Value(value.ToInt64() >> count);
        }

        public static Operand NegateInt64(Operand operand)
        {
            // Negating long.MinValue wraps back to long.MinValue when the arithmetic is unchecked.
            return new Int64Value(-operand.ToInt64());
        }

        public override ushort ToUInt16()
        {
            return (ushort)int64Value;
        }

        public override byte ToByte()
        {
            return (byte)int64Value;
        }

        public override Operand ToUnsigned()
        {
            // Reinterprets the bits, so -1 becomes 18446744073709551615.
            return new UInt64Box((ulong)int64Value);
        }

        public static Operand BitwiseXorInt64(Operand left, Operand right)
        {
            return new Int64Value(left.ToInt64() ^ right.ToInt64());
        }

        public static Operand ShiftLeftInt64(Operand value, Operand shift)
        {
            int count = shift.ToInt32() & 0x3F;
            return new Int64Value(value.ToInt64() << count);
        }

        public override System.TypeCode GetTypeCode()
        {
            return System.TypeCode.Int64;
        }

        public override System.Type GetNativeType()
        {
            return typeof(long);
        }

        public override uint ToUInt32()
        {
            return (uint)int64Value;
        }

        public override object GetRawValue()
        {
            return int64Value;
        }

        /// <summary>
        /// Returns a new accessor holding the same value, so a later SetRawValue on either instance
        /// does not affect the other.
        /// </summary>
        public override Operand Copy()
        {
            return new Int64Value(int64Value);
        }

        public override bool ToBoolean()
        {
            return int64Value != 0;
        }

        public static Operand MultiplyInt64(Operand left, Operand right, bool checkOverflow, bool isUnsigned)
        {
            if (isUnsigned)
            {
                ulong leftValue = left.ToUInt64();
                ulong rightValue = right.ToUInt64();
                ulong product = checkOverflow ? checked(leftValue * rightValue) : leftValue * rightValue;
                return new Int64Value((long)product);
            }
            long signedLeft = left.ToInt64();
            long signedRight = right.ToInt64();
            long result = checkOverflow ? checked(signedLeft * signedRight) : signedLeft * signedRight;
            return new Int64Value(result);
        }

        public override sbyte ToSByte()
        {
            return (sbyte)int64Value;
        }

        public override nuint ToUIntPtr()
        {
            // On a 4-byte platform the value is first cut to its low 32 bits, zero-extended.
            // Without this, new UIntPtr(ulong) would throw OverflowException for values above
            // uint.MaxValue. For example, 0x1_0000_0005 becomes 5.
            long value = System.UIntPtr.Size == 4 ? (uint)int64Value : int64Value;
            return new System.UIntPtr((ulong)value);
        }

        public override float ToSingle()
        {
            // float has a 24-bit significand, so large values are rounded. For example, 16777217
            // becomes 16777216.
            return int64Value;
        }

        public override short ToInt16()
        {
            return (short)int64Value;
        }

        public override nint ToNativeInt()
        {
            // On a 4-byte platform the low 32 bits are kept and sign-extended, so 0xFFFFFFFF
            // becomes -1 rather than making new IntPtr(long) throw OverflowException.
            long value = System.IntPtr.Size == 4 ? (int)int64Value : int64Value;
            return new System.IntPtr(value);
        }

        public override ulong ToUInt64()
        {
            return (ulong)int64Value;
        }

        /// <summary>
        /// A zero divisor throws DivideByZeroException. Unsigned division of the bit pattern of -2
        /// by 2 gives 0x7FFFFFFFFFFFFFFF, whereas signed division gives -1.
        /// </summary>
        public static Operand DivideInt64(Operand left, Operand right, bool isUnsigned)
        {
            if (isUnsigned)
            {
                ulong leftValue = left.ToUInt64();
                ulong rightValue = right.ToUInt64();
                return new Int64Value((long)(leftValue / rightValue));
            }
            long signedLeft = left.ToInt64();
            long signedRight = right.ToInt64();
            return new Int64Value(signedLeft / signedRight);
        }

        public override long ToInt64()
        {
            return int64Value;
        }

        public override int ToInt32()
        {
            // Keeps the low 32 bits, so 0x1_0000_0002 becomes 2.
            return (int)int64Value;
        }
    }

    private sealed partial class CallBuilder : Accessor
    {
        private float singleValue;

        /// <summary>
        /// With isUnsigned each operand is first turned into its unsigned form, so the float is
        /// built from the reinterpreted value. An Int32Value of -1 therefore enters the sum as the
        /// unsigned value 4294967295, not -1.
        /// </summary>
        public static Operand AddSingle(Operand left, Operand right, bool checkOverflow, bool isUnsigned)
        {
            Operand leftOperand = isUnsigned ? left.ToUnsigned() : left;
            Operand rightOperand = isUnsigned ? right.ToUnsigned() : right;
            return new CallBuilder(leftOperand.ToSingle() + rightOperand.ToSingle());
        }

        public override bool ToBoolean()
        {
            // Convert.ToBoolean on a float returns true for any nonzero value, so 0.5f gives true.
            return Convert.ToBoolean(singleValue);
        }

        public override object GetRawValue()
        {
            return singleValue;
        }

        public override short ToInt16()
        {
            // The cast truncates toward zero, so -2.7f becomes -2.
            return (short)singleValue;
        }

        /// <summary>
        /// Converts both operands in the same way as AddSingle before subtracting in float
        /// precision.
        /// </summary>
        public static Operand SubtractSingle(Operand left, Operand right, bool checkOverflow, bool isUnsigned)
        {
            Operand leftOperand = isUnsigned ? left.ToUnsigned() : left;
            Operand rightOperand = isUnsigned ? right.ToUnsigned() : right;
            return new CallBuilder(leftOperand.ToSingle() - rightOperand.ToSingle());
        }

        public override ushort ToUInt16()
        {
            return (ushort)singleValue;
        }
    }
}
