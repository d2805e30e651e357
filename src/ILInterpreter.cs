/*
 * Defines the interpreter's evaluation-stack cells for booleans, chars, 8-, 16-, 32- and 64-bit
 * integers, object references and unmanaged pointers. Each cell keeps one typed field, reads .NET
 * values in through SetObject with Convert, and hands them back through narrowing or widening
 * conversions that wrap bits in an unchecked context. AsBase turns the small integer cells and
 * UInt32Value into an Int32Value, and UInt64Value into an Int64Value. PointerAccessor stores a
 * boxed pointer along with an integer cell for the same address, and all of its numeric reads go
 * through that cell. The static helpers compare values into the codes 1, 32 or 4, or subtract
 * pointer addresses.
 */
using System;
using System.Reflection;

public partial class ILInterpreter
{
    private sealed partial class Int16Value : StackValue
    {
        /// <summary>
        /// Widens through ToInt32 into a plain Int32Value, which drops the 16-bit identity of the
        /// cell.
        /// </summary>
        public override TypedValue AsBase()
        {
            return new Int32Value(ToInt32());
        }

        public override void SetObject(object i)
        {
            // Convert.ToInt16 throws OverflowException for values outside -32768..32767 and gives
            // 0 for null, so the stored short is always in range.
            shortValue = Convert.ToInt16(i);
        }

        public override short ToInt16()
        {
            return shortValue;
        }
    }

    private sealed partial class UInt16Value : StackValue
    {
        /// <summary>
        /// Holds the unsigned 16-bit value; ToInt32 and ToUInt32 zero-extend it, so 65535 gives
        /// 65535.
        /// </summary>
        private ushort value;

        public override TypedValue AsBase()
        {
            return new Int32Value(ToInt32());
        }

        public override uint ToUInt32()
        {
            return value;
        }

        public override ushort ToUInt16()
        {
            return value;
        }

        public override sbyte ToSByte()
        {
            // Keeps only the low byte and reads it as signed, so 300 becomes 44 and 255 becomes
            // -1.
            return (sbyte)value;
        }

        public override short ToInt16()
        {
            // Values from 32768 up come back negative, so 65535 gives -1.
            return (short)value;
        }

        public override byte ToByte()
        {
            return (byte)value;
        }

        public override object GetBoxedValue()
        {
            return value;
        }

        public override int ToInt32()
        {
            return value;
        }

        public override void SetObject(object i)
        {
            value = Convert.ToUInt16(i);
        }

        public override StackValue Clone()
        {
            return new UInt16Value(value);
        }
    }

    private sealed class BoolCell : StackValue
    {
        private bool value;

        public BoolCell(bool i)
        {
            value = i;
        }

        public override StackValue Clone()
        {
            return new BoolCell(value);
        }

        public override void SetObject(object i)
        {
            value = Convert.ToBoolean(i);
        }

        public override int ToInt32()
        {
            // Maps the flag to the integer form the other cells use: true gives 1 and false gives
            // 0.
            return value ? 1 : 0;
        }

        public override TypedValue AsBase()
        {
            return new Int32Value(ToInt32());
        }

        public override object GetBoxedValue()
        {
            return value;
        }
    }

    private sealed partial class CharCell : StackValue
    {
        /// <summary>
        /// Holds a UTF-16 code unit; the numeric reads use its code value, so 'A' reads as 65.
        /// </summary>
        private char value;

        public override StackValue Clone()
        {
            return new CharCell(value);
        }

        public override uint ToUInt32()
        {
            return value;
        }

        public override byte ToByte()
        {
            return (byte)value;
        }

        public override void SetObject(object i)
        {
            value = Convert.ToChar(i);
        }

        public override int ToInt32()
        {
            return value;
        }

        public override ushort ToUInt16()
        {
            return value;
        }

        public override TypedValue AsBase()
        {
            return new Int32Value(ToInt32());
        }

        public override sbyte ToSByte()
        {
            // Keeps the low byte as signed, so a char with code 233 gives -23 and one with code
            // 321 gives 65.
            return (sbyte)value;
        }

        public override Type GetValueType()
        {
            // Reports char rather than an integer type, so callers that ask for the type can still
            // tell it apart from a ushort that holds the same bits.
            return typeof(char);
        }

        public override object GetBoxedValue()
        {
            return value;
        }

        public override short ToInt16()
        {
            return (short)value;
        }
    }

    private sealed partial class ByteCell : StackValue
    {
        private byte value;

        public override void SetObject(object i)
        {
            // Convert.ToByte throws OverflowException for anything outside 0..255.
            value = Convert.ToByte(i);
        }

        public override short ToInt16()
        {
            return value;
        }

        public override uint ToUInt32()
        {
            return value;
        }

        public override byte ToByte()
        {
            return value;
        }

        public override TypedValue AsBase()
        {
            return new Int32Value(ToInt32());
        }

        public override int ToInt32()
        {
            return value;
        }

        public override ushort ToUInt16()
        {
            return value;
        }

        public override StackValue Clone()
        {
            return new ByteCell(value);
        }

        public override object GetBoxedValue()
        {
            return value;
        }

        public override sbyte ToSByte()
        {
            // Byte values above 127 wrap to negatives, so 200 gives -56.
            return (sbyte)value;
        }
    }

    private sealed class SByteCell : StackValue
    {
        private sbyte value;

        public SByteCell(sbyte i)
        {
            value = i;
        }

        public override object GetBoxedValue()
        {
            return value;
        }

        public override void SetObject(object i)
        {
            value = Convert.ToSByte(i);
        }

        public override uint ToUInt32()
        {
            // Sign-extends before reinterpreting, so -1 gives 4294967295.
            return (uint)value;
        }

        public override sbyte ToSByte()
        {
            return value;
        }

        public override ushort ToUInt16()
        {
            // -1 gives 65535, because the sign bits fill the upper part.
            return (ushort)value;
        }

        public override StackValue Clone()
        {
            return new SByteCell(value);
        }

        public override short ToInt16()
        {
            return value;
        }

        public override TypedValue AsBase()
        {
            return new Int32Value(ToInt32());
        }

        public override byte ToByte()
        {
            // -1 gives 255, and any value from 0 to 127 stays the same.
            return (byte)value;
        }

        public override int ToInt32()
        {
            return value;
        }
    }

    private sealed class UInt32Value : StackValue
    {
        private uint value;

        public UInt32Value(uint i)
        {
            value = i;
        }

        public override TypedValue AsBase()
        {
            // Goes through ToInt32, which keeps the same 32 bits, so 4294967295 becomes
            // Int32Value(-1).
            return new Int32Value(ToInt32());
        }

        public override sbyte ToSByte()
        {
            return (sbyte)value;
        }

        public override void SetObject(object i)
        {
            value = Convert.ToUInt32(i);
        }

        public override ushort ToUInt16()
        {
            return (ushort)value;
        }

        public override byte ToByte()
        {
            return (byte)value;
        }

        public override object GetBoxedValue()
        {
            return value;
        }

        public override uint ToUInt32()
        {
            return value;
        }

        public override short ToInt16()
        {
            return (short)value;
        }

        public override StackValue Clone()
        {
            return new UInt32Value(value);
        }

        public override int ToInt32()
        {
            // Keeps the bit pattern, so values from 2147483648 up come back negative.
            return (int)value;
        }
    }

    private sealed class UInt64Value : StackValue
    {
        private ulong value;

        public UInt64Value(ulong i)
        {
            value = i;
        }

        public override int ToInt32()
        {
            // Keeps the low 32 bits, so 4294967296 gives 0.
            return (int)value;
        }

        public override long ToInt64()
        {
            // ulong.MaxValue gives -1, because the bits are reinterpreted rather than
            // range-checked.
            return (long)value;
        }

        public override object GetBoxedValue()
        {
            return value;
        }

        public override byte ToByte()
        {
            return (byte)value;
        }

        public override ulong ToUInt64()
        {
            return value;
        }

        public override ushort ToUInt16()
        {
            return (ushort)value;
        }

        public override StackValue Clone()
        {
            return new UInt64Value(value);
        }

        public override void SetObject(object i)
        {
            value = Convert.ToUInt64(i);
        }

        public override short ToInt16()
        {
            return (short)value;
        }

        public override uint ToUInt32()
        {
            return (uint)value;
        }

        public override TypedValue AsBase()
        {
            // Widens to the signed 64-bit base cell through ToInt64, so values above long.MaxValue
            // turn negative.
            return new Int64Value(ToInt64());
        }

        public override sbyte ToSByte()
        {
            return (sbyte)value;
        }
    }

    /// <summary>
    /// Wraps an arbitrary reference, and SetObject stores the given object without converting it.
    /// </summary>
    private sealed class ObjectValue : TypedValue
    {
        private object value;

        public ObjectValue(object i)
        {
            value = i;
        }

        public override object GetBoxedValue()
        {
            return value;
        }

        public override StackValue Clone()
        {
            return new ObjectValue(value);
        }

        public override void SetObject(object i)
        {
            value = i;
        }

        public override Type GetValueType()
        {
            return typeof(object);
        }

        public override TypeCode GetTypeCode()
        {
            return TypeCode.Object;
        }

        public static StackValue CompareEqual(StackValue a, StackValue b)
        {
            object ao = a.GetBoxedValue();
            object bo = b.GetBoxedValue();
            int resp;
            // Uses reference equality on object, so two separate boxes that hold the same number
            // do not match. The code is 1 for the same reference or two nulls, 32 when b is
            // non-null, and 4 when only b is null.
            if (ao == bo)
                resp = 1;
            else if (bo != null)
                resp = 32;
            else
                resp = 4;
            return new Int32Value(resp);
        }

        public override bool ToBoolean()
        {
            // A null reference reads as false, and any other object, including a boxed zero, reads
            // as true.
            return value != null;
        }
    }

    private sealed partial class PointerAccessor : TypedValue
    {
        /// <summary>
        /// The Type returned by GetValueType. Clone and SubtractWithPointers pass it on to new
        /// instances.
        /// </summary>
        private Type type;
        /// <summary>
        /// Integer cell for the address, built by CreateFromPointer. It is an Int32Value on 32-bit
        /// processes and an Int64Value otherwise.
        /// </summary>
        private StackValue accessor;
        /// <summary>
        /// The boxed Pointer handed back by GetBoxedValue and unboxed by ToPointer.
        /// </summary>
        private object value;

        public override nint AsNativeInt()
        {
            return accessor.AsNativeInt();
        }

        public override long ToInt64()
        {
            return accessor.ToInt64();
        }

        /// <summary>
        /// A zero address, from a null box or a boxed zero pointer, gives false; any other address
        /// gives true.
        /// </summary>
        public override bool ToBoolean()
        {
            return accessor.ToBoolean();
        }

        public override object ConvertTo(Type targetType, bool is_unsigned)
        {
            return accessor.ConvertTo(targetType, is_unsigned);
        }

        /// <summary>
        /// Despite the name, this compares the two operands and gives 1 when they are equal, 32
        /// when a is below b, and 4 when a is above b. Either operand may be the pointer, and the
        /// pointer's type code picks the width. For example, with signed values a=3 and b=7 the
        /// result is 32. Read as unsigned, -1 against 1 gives 4.
        /// </summary>
        public static StackValue Subtract(StackValue a, StackValue b, bool is_unsigned)
        {
            PointerAccessor pointer;
            if (a is PointerAccessor)
                pointer = (PointerAccessor)a;
            else
                pointer = (PointerAccessor)b;

            int resp;
            // A UInt32 type code selects 32-bit reads; any other type code compares all 64 bits.
            if (pointer.GetTypeCode() == TypeCode.UInt32)
            {
                if (is_unsigned)
                {
                    uint au = a.ToUInt32();
                    uint bu = b.ToUInt32();
                    // The equality test comes first, so the following <= check only catches a
                    // strictly smaller value.
                    if (au == bu)
                        resp = 1;
                    else if (au <= bu)
                        resp = 32;
                    else
                        resp = 4;
                }
                else
                {
                    int ai = a.ToInt32();
                    int bi = b.ToInt32();
                    if (ai == bi)
                        resp = 1;
                    else if (ai <= bi)
                        resp = 32;
                    else
                        resp = 4;
                }
            }
            else if (is_unsigned)
            {
                ulong au = a.ToUInt64();
                ulong bu = b.ToUInt64();
                if (au == bu)
                    resp = 1;
                else if (au <= bu)
                    resp = 32;
                else
                    resp = 4;
            }
            else
            {
                long al = a.ToInt64();
                long bl = b.ToInt64();
                if (al == bl)
                    resp = 1;
                else if (al <= bl)
                    resp = 32;
                else
                    resp = 4;
            }

            return new Int32Value(resp);
        }

        public override object GetBoxedValue()
        {
            return value;
        }

        public override ulong ToUInt64()
        {
            return accessor.ToUInt64();
        }

        public override float ToSingle()
        {
            return accessor.ToSingle();
        }

        /// <summary>
        /// Subtracts b from a at the pointer's width and boxes the difference as a new pointer of
        /// the same value type. An overflow only throws when check_overflow is set.
        /// </summary>
        public static unsafe StackValue SubtractWithPointers(StackValue a, StackValue b, bool check_overflow, bool is_unsigned)
        {
            PointerAccessor pointer;
            if (a is PointerAccessor)
                pointer = (PointerAccessor)a;
            else
                pointer = (PointerAccessor)b;

            IntPtr address;
            // With a UInt32 type code the arithmetic is done in 32 bits and then widened into
            // IntPtr, so wraparound follows 32-bit rules.
            if (pointer.GetTypeCode() == TypeCode.UInt32)
            {
                int difference;
                if (is_unsigned)
                {
                    uint au = a.ToUInt32();
                    uint bu = b.ToUInt32();
                    uint du;
                    // checked throws OverflowException, for example with au=2 and bu=5. Unchecked,
                    // that same pair gives 4294967293.
                    if (check_overflow)
                        du = checked(au - bu);
                    else
                        du = au - bu;
                    // The unsigned difference is reinterpreted as signed, so the 4294967293 from
                    // 2-5 becomes -3.
                    difference = (int)du;
                }
                else
                {
                    int ai = a.ToInt32();
                    int bi = b.ToInt32();
                    if (check_overflow)
                        difference = checked(ai - bi);
                    else
                        difference = ai - bi;
                }
                address = new IntPtr(difference);
            }
            else
            {
                long difference;
                if (is_unsigned)
                {
                    ulong au = a.ToUInt64();
                    ulong bu = b.ToUInt64();
                    ulong du;
                    if (check_overflow)
                        du = checked(au - bu);
                    else
                        du = au - bu;
                    // Keeps the bits, so an unsigned wrap of 2-5 gives -3 here as well.
                    difference = (long)du;
                }
                else
                {
                    long al = a.ToInt64();
                    long bl = b.ToInt64();
                    if (check_overflow)
                        difference = checked(al - bl);
                    else
                        difference = al - bl;
                }
                address = new IntPtr(difference);
            }

            // Pointer.Box rebuilds a boxed pointer from the raw difference, which lets the result
            // take part in later pointer operations.
            object boxed = Pointer.Box(address.ToPointer(), pointer.GetValueType());
            return new PointerAccessor(boxed, pointer.GetValueType());
        }

        public override sbyte ToSByte()
        {
            return accessor.ToSByte();
        }

        public override unsafe void* ToPointer()
        {
            // Pointer.Unbox reads the raw address back from the boxed Pointer that SetObject
            // stored.
            return Pointer.Unbox(value);
        }

        public override int ToInt32()
        {
            return accessor.ToInt32();
        }

        public override void SetObject(object i)
        {
            // value and accessor must be set together. Numeric reads and ToBoolean go through
            // accessor, while GetBoxedValue and ToPointer use value, so both have to describe the
            // same address.
            value = i;
            accessor = CreateFromPointer(i);
        }

        public override short ToInt16()
        {
            return accessor.ToInt16();
        }

        public override double ToDouble()
        {
            return accessor.ToDouble();
        }

        public override ushort ToUInt16()
        {
            return accessor.ToUInt16();
        }

        private static unsafe StackValue CreateFromPointer(object boxed)
        {
            IntPtr address;
            // A null box is treated as address zero, which in turn makes ToBoolean and the numeric
            // reads give zero.
            if (boxed != null)
                address = new IntPtr(Pointer.Unbox(boxed));
            else
                address = IntPtr.Zero;

            // Matches the process pointer size, so on 32-bit processes the address cell holds 32
            // bits and Subtract's 32-bit path reads the whole address.
            if (IntPtr.Size == 4)
                return new Int32Value(address.ToInt32());
            return new Int64Value(address.ToInt64());
        }

        public override StackValue Clone()
        {
            // The copy shares the same boxed Pointer object, which holds an immutable address, and
            // it gets its own cell.
            return new PointerAccessor(value, type);
        }

        public override Type GetValueType()
        {
            return type;
        }

        public override byte ToByte()
        {
            return accessor.ToByte();
        }

        public override uint ToUInt32()
        {
            return accessor.ToUInt32();
        }
    }
}
