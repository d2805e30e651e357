/*
 * Nested accessor classes give one Element/NumericBase interface over different stored values: a
 * boxed pointer, a copied value type, an array, another element, a pair of elements, or a field
 * reached through an owner element. PointerAccessor keeps a boxed pointer beside a numeric element
 * sized by IntPtr.Size. Its static Difference and Compare pick arithmetic width from the process
 * pointer size and return new elements. ForwardingAccessor, BarrierAccessor, PairAccessor and
 * FieldAccessor pass their work on to other elements. BarrierAccessor wraps each value read or
 * write in Thread.MemoryBarrier. Unwrap hands back a new accessor, and what it shares with the old
 * one depends on the class.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;

public partial class MethodBodyDecoder
{
    private sealed partial class PointerAccessor : NumericBase
    {
        /// <summary>
        /// Compare returns exactly one of these three values, wrapped in an Int32Value.
        /// </summary>
        private const int CompareLess = 2;

        private const int CompareEqual = 16;

        private const int CompareGreater = 64;

        /// <summary>
        /// Both fields must change together. boxedValue backs ToPointer, and innerValue backs
        /// HasValue and every numeric conversion.
        /// </summary>
        public override void SetValue(object value)
        {
            // Both fields are assigned on every call, so ToPointer and the numeric members agree.
            // A null value leaves innerValue holding a zero address.
            boxedValue = value;
            innerValue = FromObject(value);
        }

        /// <summary>
        /// Difference copies this type into its result, so the pointer type carries through the
        /// arithmetic.
        /// </summary>
        public override Type GetClrType()
        {
            return elementType;
        }

        /// <summary>
        /// Each numeric conversion reads innerValue, which is an Int32Value or Int64Value built by
        /// FromObject. The boxed pointer is not read again here.
        /// </summary>
        public override sbyte ToSByte()
        {
            return innerValue.ToSByte();
        }

        public override IntPtr ToNativeInt()
        {
            return innerValue.ToNativeInt();
        }

        public override float ToSingle()
        {
            return innerValue.ToSingle();
        }

        /// <summary>
        /// A zero address, from a null box or a boxed zero pointer, reports no value.
        /// </summary>
        public override bool HasValue()
        {
            return innerValue.HasValue();
        }

        public override int ToInt32()
        {
            return innerValue.ToInt32();
        }

        public override long ToInt64()
        {
            return innerValue.ToInt64();
        }

        public override nuint ToNativeUInt()
        {
            return innerValue.ToNativeUInt();
        }

        public override ushort ToUInt16()
        {
            return innerValue.ToUInt16();
        }

        public override uint ToUInt32()
        {
            return innerValue.ToUInt32();
        }

        public override byte ToByte()
        {
            return innerValue.ToByte();
        }

        public override short ToInt16()
        {
            return innerValue.ToInt16();
        }

        public override object ConvertTo(Type type, bool isChecked)
        {
            return innerValue.ConvertTo(type, isChecked);
        }

        /// <summary>
        /// Reads the original box rather than innerValue, so the pointer comes back with its full
        /// native width.
        /// </summary>
        public override unsafe void* ToPointer()
        {
            return Pointer.Unbox(boxedValue);
        }

        /// <summary>
        /// Subtracts the two addresses at the process pointer width and boxes the result with the
        /// pointer operand's element type. checkOverflow makes an out-of-range result throw
        /// OverflowException. Otherwise the result wraps.
        /// </summary>
        public static unsafe Element Difference(Element left, Element right, bool checkOverflow, bool isUnsigned)
        {
            // Either operand may be the pointer. If neither is a PointerAccessor, the cast to
            // right throws InvalidCastException.
            PointerAccessor pointer = left is PointerAccessor ? (PointerAccessor)left : (PointerAccessor)right;
            IntPtr difference;
            // GetTypeCode depends only on IntPtr.Size, so this chooses 32-bit arithmetic in a
            // 32-bit process, whatever the operand types are.
            if (pointer.GetTypeCode() == TypeCode.UInt32)
            {
                int value;
                if (isUnsigned)
                {
                    uint first = left.ToUInt32();
                    uint second = right.ToUInt32();
                    // The subtraction runs as uint and the bits are then read as int. For example,
                    // 0x10 - 0x20 unchecked gives 0xFFFFFFF0, which is -16. With checkOverflow the
                    // same inputs throw, because the uint result would be negative.
                    value = unchecked((int)(checkOverflow ? checked(first - second) : first - second));
                }
                else
                {
                    int first = left.ToInt32();
                    int second = right.ToInt32();
                    value = checkOverflow ? checked(first - second) : unchecked(first - second);
                }

                difference = new IntPtr(value);
            }
            else
            {
                long value;
                if (isUnsigned)
                {
                    ulong first = left.ToUInt64();
                    ulong second = right.ToUInt64();
                    // Same pattern at 64 bits: ulong subtraction, then the bits are reread as
                    // long.
                    value = unchecked((long)(checkOverflow ? checked(first - second) : first - second));
                }
                else
                {
                    long first = left.ToInt64();
                    long second = right.ToInt64();
                    value = checkOverflow ? checked(first - second) : unchecked(first - second);
                }

                difference = new IntPtr(value);
            }

            // The IntPtr is boxed as a pointer of the element type, so the new accessor's SetValue
            // path can unbox it again.
            object boxed = Pointer.Box(difference.ToPointer(), pointer.GetClrType());
            return new PointerAccessor(boxed, pointer.GetClrType());
        }

        /// <summary>
        /// Returns an Int32Value holding CompareLess, CompareEqual or CompareGreater. Width is
        /// chosen as in Difference, and isUnsigned decides how the high bit is read.
        /// </summary>
        public static Element Compare(Element left, Element right, bool isUnsigned)
        {
            PointerAccessor pointer = left is PointerAccessor ? (PointerAccessor)left : (PointerAccessor)right;
            int result;
            if (pointer.GetTypeCode() == TypeCode.UInt32)
            {
                if (isUnsigned)
                {
                    uint first = left.ToUInt32();
                    uint second = right.ToUInt32();
                    // Unsigned 0xFFFFFFFF against 1 gives CompareGreater. The signed branch reads
                    // the same bits as -1 and gives CompareLess.
                    result = first == second ? CompareEqual : (first > second ? CompareGreater : CompareLess);
                }
                else
                {
                    int first = left.ToInt32();
                    int second = right.ToInt32();
                    result = first == second ? CompareEqual : (first > second ? CompareGreater : CompareLess);
                }
            }
            else if (isUnsigned)
            {
                ulong first = left.ToUInt64();
                ulong second = right.ToUInt64();
                result = first == second ? CompareEqual : (first > second ? CompareGreater : CompareLess);
            }
            else
            {
                long first = left.ToInt64();
                long second = right.ToInt64();
                result = first == second ? CompareEqual : (first > second ? CompareGreater : CompareLess);
            }

            return new Int32Value(result);
        }

        /// <summary>
        /// Reports an unsigned code sized by the process, even though innerValue holds a signed
        /// Int32Value or Int64Value.
        /// </summary>
        public override TypeCode GetTypeCode()
        {
            return IntPtr.Size == 4 ? TypeCode.UInt32 : TypeCode.UInt64;
        }

        public override double ToDouble()
        {
            return innerValue.ToDouble();
        }

        /// <summary>
        /// Converts a boxed pointer to a numeric element. A null box becomes address zero, which
        /// makes HasValue false.
        /// </summary>
        private static unsafe Element FromObject(object value)
        {
            IntPtr address;
            if (value != null)
            {
                address = new IntPtr(Pointer.Unbox(value));
            }
            else
            {
                address = IntPtr.Zero;
            }

            // The narrowing ToInt32 is only taken when pointers are four bytes, so the address
            // fits.
            if (IntPtr.Size == 4)
            {
                return new Int32Value(address.ToInt32());
            }

            return new Int64Value(address.ToInt64());
        }
    }

    private sealed partial class FieldCopyAccessor : NumericBase
    {
        private object storedObject;

        public override object GetValue()
        {
            return storedObject;
        }

        /// <summary>
        /// Only null or a boxed value type is accepted. Reference objects throw ArgumentException,
        /// so Unwrap only ever copies value types.
        /// </summary>
        public override void SetValue(object value)
        {
            if (value != null && !(value is ValueType))
            {
                throw new ArgumentException();
            }

            storedObject = value;
        }

        /// <summary>
        /// Builds a new instance with Activator.CreateInstance and copies each public and
        /// non-public instance field into it. The copy is shallow: reference-typed fields still
        /// point at the same objects. A null stored value stays null.
        /// </summary>
        public override Element Unwrap()
        {
            object copy = null;
            if (storedObject != null)
            {
                Type type = storedObject.GetType();
                FieldInfo[] fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                copy = Activator.CreateInstance(type);
                for (int i = 0; i < fields.Length; i++)
                {
                    FieldInfo field = fields[i];
                    // The copy is a separate box, so field writes to the unwrapped accessor do not
                    // reach storedObject.
                    field.SetValue(copy, field.GetValue(storedObject));
                }
            }

            return new FieldCopyAccessor(copy);
        }
    }

    private sealed class ArrayAccessor : NumericBase
    {
        private Array array;

        /// <summary>
        /// Only null counts as no value. An empty array still reports a value.
        /// </summary>
        public override bool HasValue()
        {
            return array != null;
        }

        public override void SetValue(object value)
        {
            // A value that is not an Array throws InvalidCastException. Null is accepted and
            // clears HasValue.
            array = (Array)value;
        }

        public override Type GetClrType()
        {
            return typeof(Array);
        }

        /// <summary>
        /// The new accessor shares the same array reference, so element writes through either
        /// accessor are seen by both.
        /// </summary>
        public override Element Unwrap()
        {
            return new ArrayAccessor(array);
        }

        public override object GetValue()
        {
            return array;
        }

        public ArrayAccessor(Array array)
        {
            this.array = array;
        }
    }

    private abstract class NullableAccessorBase : NumericBase
    {
        /// <summary>
        /// Each subclass reports itself as a reference unless it overrides this member.
        /// </summary>
        public override bool IsReference()
        {
            return true;
        }
    }

    /// <summary>
    /// Forwards every member to one wrapped element. HasValue checks only that an element is
    /// wrapped; it does not ask the wrapped element's own HasValue.
    /// </summary>
    private sealed class ForwardingAccessor : NullableAccessorBase
    {
        private Element wrapped;

        public override Element Unwrap()
        {
            // Both forwarders point at the same wrapped element, so a write through either one
            // reaches that element.
            return new ForwardingAccessor(wrapped);
        }

        public override bool HasValue()
        {
            return wrapped != null;
        }

        public override object GetValue()
        {
            return wrapped.GetValue();
        }

        public override void SetField(FieldInfo field, object value)
        {
            wrapped.SetField(field, value);
        }

        public override Type GetClrType()
        {
            return wrapped.GetClrType();
        }

        public override void SetValue(object value)
        {
            wrapped.SetValue(value);
        }

        public ForwardingAccessor(Element wrapped)
        {
            this.wrapped = wrapped;
        }
    }

    private sealed class BarrierAccessor : NumericBase
    {
        private Element guarded;

        /// <summary>
        /// A read takes the value and then fences. A write fences and then stores. Together these
        /// keep other memory accesses from being reordered across the guarded access.
        /// </summary>
        public override object GetValue()
        {
            object result = guarded.GetValue();
            Thread.MemoryBarrier();
            return result;
        }

        public override sbyte ToSByte()
        {
            sbyte result = guarded.ToSByte();
            Thread.MemoryBarrier();
            return result;
        }

        public override void SetValue(object value)
        {
            Thread.MemoryBarrier();
            guarded.SetValue(value);
        }

        /// <summary>
        /// Type queries return the guarded element's answers with no fence, because they do not
        /// read the stored value.
        /// </summary>
        public override Type GetClrType()
        {
            return guarded.GetClrType();
        }

        public override TypeCode GetTypeCode()
        {
            return guarded.GetTypeCode();
        }

        public override float ToSingle()
        {
            float result = guarded.ToSingle();
            Thread.MemoryBarrier();
            return result;
        }

        public override byte ToByte()
        {
            byte result = guarded.ToByte();
            Thread.MemoryBarrier();
            return result;
        }

        public override int ToInt32()
        {
            int result = guarded.ToInt32();
            Thread.MemoryBarrier();
            return result;
        }

        public override ushort ToUInt16()
        {
            ushort result = guarded.ToUInt16();
            Thread.MemoryBarrier();
            return result;
        }

        public override NumericBase AsTypedValue()
        {
            // Returns itself rather than the guarded element, so typed access still goes through
            // the barriers.
            return this;
        }

        public override ulong ToUInt64()
        {
            ulong result = guarded.ToUInt64();
            Thread.MemoryBarrier();
            return result;
        }

        public override long ToInt64()
        {
            long result = guarded.ToInt64();
            Thread.MemoryBarrier();
            return result;
        }

        public override bool IsReference()
        {
            return guarded.IsReference();
        }

        public override double ToDouble()
        {
            double result = guarded.ToDouble();
            Thread.MemoryBarrier();
            return result;
        }

        public override uint ToUInt32()
        {
            uint result = guarded.ToUInt32();
            Thread.MemoryBarrier();
            return result;
        }

        public override Element Unwrap()
        {
            // A barrier accessor cannot be unwrapped. Callers must not call Unwrap on one.
            throw new InvalidOperationException();
        }

        public override void SetField(FieldInfo field, object value)
        {
            Thread.MemoryBarrier();
            guarded.SetField(field, value);
        }

        public override bool HasValue()
        {
            bool result = guarded.HasValue();
            Thread.MemoryBarrier();
            return result;
        }

        public override short ToInt16()
        {
            short result = guarded.ToInt16();
            Thread.MemoryBarrier();
            return result;
        }

        public BarrierAccessor(Element value)
        {
            guarded = value;
        }
    }

    private sealed partial class PairAccessor : NullableAccessorBase
    {
        /// <summary>
        /// Reads come only from second. On a write, first is refreshed from second.
        /// </summary>
        private Element first;

        private Element second;

        public override object GetValue()
        {
            return second.GetValue();
        }

        public override void SetValue(object value)
        {
            // second is written first, and first then receives whatever second reports back. That
            // keeps first matching second's stored value, not the raw argument.
            second.SetValue(value);
            first.SetValue(second.GetValue());
        }

        public override Type GetClrType()
        {
            return second.GetClrType();
        }

        public override Element Unwrap()
        {
            // Swaps the roles: the new accessor reads from the old first and mirrors writes into
            // the old second.
            return new PairAccessor(second, first);
        }

        public override bool HasValue()
        {
            // Tests only that second is present, not what value it holds.
            return second != null;
        }
    }

    private sealed class FieldAccessor : NullableAccessorBase
    {
        private Element owner;

        private FieldInfo targetField;

        public override Element Unwrap()
        {
            return new FieldAccessor(targetField, owner);
        }

        public override Type GetClrType()
        {
            return targetField.FieldType;
        }

        /// <summary>
        /// When the owner holds a pointer to a struct, the struct is read from its native address
        /// with Marshal.PtrToStructure and the field comes from that copy. Any other owner supplies
        /// its value as the instance directly.
        /// </summary>
        public override object GetValue()
        {
            object instance;
            if (owner.GetClrType().IsPointer && targetField.DeclaringType.IsValueType)
            {
                IntPtr address = owner.ToNativeInt();
                instance = Marshal.PtrToStructure(address, targetField.DeclaringType);
            }
            else
            {
                instance = owner.GetValue();
            }

            return targetField.GetValue(instance);
        }

        public override void SetValue(object value)
        {
            // Writes always go through the owner's SetField and never take the pointer-and-struct
            // path that reads use.
            owner.SetField(targetField, value);
        }

        public FieldAccessor(FieldInfo field, Element owner)
        {
            targetField = field;
            this.owner = owner;
        }
    }

    private sealed partial class ArrayElementAccessor : NullableAccessorBase
    {
        /// <summary>
        /// Position paired with the array field below.
        /// </summary>
        private int index;

        private Array array;
    }
}
