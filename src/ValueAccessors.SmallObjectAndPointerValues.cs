/*
 * Wraps small scalar values, object references and unmanaged pointers as mutable accessors that
 * share one set of conversion methods. Each wrapper stores one typed field and replaces it through
 * SetRawValue with the matching Convert method. Copy hands out an independent wrapper, and
 * AsPrimitive widens the value into a new Int32Value, or an Int64Value for UInt64. Narrowing
 * conversions are plain casts, so in the default unchecked context they truncate or reinterpret
 * bits instead of throwing. PointerValue keeps a boxed pointer together with an integer view of
 * its address, and its static CompareOrdered and Difference choose 32- or 64-bit arithmetic from
 * the process pointer size.
 */
using System;
using System.Reflection;

public partial class ValueAccessors
{
    /// <summary>
    /// 封装 <see cref="Boolean"/> 类型的动态值。
    /// </summary>
    private sealed partial class BooleanValue : StackValue
    {
        // 动态值
        private Boolean boolValue;

        /// <summary>
        /// 使用 <see cref="Boolean"/> 类型的值初始化 <see cref="BooleanValue"/> 类的新实例。
        /// </summary>
        /// <param name="value">用于初始化动态类型的值。</param>
        public BooleanValue(Boolean value)
        {
            this.boolValue = value;
        }

        /// <summary>
        /// 使用任意对象设置当前值。
        /// </summary>
        /// <param name="value">要转换的值。</param>
        public override void SetRawValue(Object value)
        {
            // Convert.ToBoolean maps any nonzero number to true and a null reference to false. A
            // string must read True or False, ignoring case. A Char or another type with no
            // Boolean conversion throws InvalidCastException.
            this.boolValue = Convert.ToBoolean(value);
        }

        /// <summary>
        /// 创建当前值的副本。
        /// </summary>
        public override StackValue Copy()
        {
            // The copy holds the same Boolean in a separate wrapper, so a later SetRawValue on
            // either instance leaves the other unchanged.
            return new BooleanValue(this.boolValue);
        }

        /// <summary>
        /// 将当前值作为对象返回。
        /// </summary>
        public override Object GetRawValue()
        {
            return this.boolValue;
        }

        /// <summary>
        /// 将当前值提升为 32 位有符号整数。
        /// </summary>
        public override AccessorBase AsPrimitive()
        {
            // The promoted value is a new Int32Value built from AsInt32, so changes made to it
            // never reach this wrapper.
            return new Int32Value(this.AsInt32());
        }
    }

    /// <summary>
    /// 封装 <see cref="Char"/> 类型的动态值。
    /// </summary>
    private sealed class CharLiteral : StackValue
    {
        // 动态值
        private Char charValue;

        /// <summary>
        /// 使用 <see cref="Char"/> 类型的值初始化 <see cref="CharLiteral"/> 类的新实例。
        /// </summary>
        /// <param name="value">用于初始化动态类型的值。</param>
        public CharLiteral(Char value)
        {
            this.charValue = value;
        }

        public override Type GetValueType()
        {
            return typeof(Char);
        }

        public override Int32 AsInt32()
        {
            // Char widens implicitly, so the result is the UTF-16 code unit; for example 'A' gives
            // 65.
            return this.charValue;
        }

        public override SByte AsSByte()
        {
            // The cast keeps only the low 8 bits as a signed byte, so U+0100 becomes 0 and U+00FF
            // becomes -1.
            return (SByte)this.charValue;
        }

        public override StackValue Copy()
        {
            return new CharLiteral(this.charValue);
        }

        public override void SetRawValue(Object value)
        {
            // Convert.ToChar accepts integers in 0..65535 and one-character strings. A number out
            // of that range throws OverflowException, and Boolean or floating-point input throws
            // InvalidCastException.
            this.charValue = Convert.ToChar(value);
        }

        public override Byte AsByte()
        {
            // The high byte is dropped, so U+0141 yields 0x41, which is 65.
            return (Byte)this.charValue;
        }

        public override UInt16 AsUInt16()
        {
            return this.charValue;
        }

        public override Object GetRawValue()
        {
            return this.charValue;
        }

        /// <summary>
        /// 将当前值提升为 32 位有符号整数。
        /// </summary>
        public override AccessorBase AsPrimitive()
        {
            // The widening goes through AsInt32, so the new Int32Value holds the code unit number
            // and no longer holds a Char.
            return new Int32Value(this.AsInt32());
        }

        public override UInt32 AsUInt32()
        {
            // Widening from Char cannot lose bits, so no cast is needed.
            return this.charValue;
        }

        public override Int16 AsInt16()
        {
            // Code units above 32767 come out negative, so U+FFFF gives -1.
            return (Int16)this.charValue;
        }
    }

    /// <summary>
    /// 封装 <see cref="Byte"/> 类型的动态值。
    /// </summary>
    private sealed class ByteLiteral : StackValue
    {
        // 动态值
        private Byte byteValue;

        /// <summary>
        /// 使用 <see cref="Byte"/> 类型的值初始化 <see cref="ByteLiteral"/> 类的新实例。
        /// </summary>
        /// <param name="value">用于初始化动态类型的值。</param>
        public ByteLiteral(Byte value)
        {
            this.byteValue = value;
        }

        public override UInt32 AsUInt32()
        {
            return this.byteValue;
        }

        public override UInt16 AsUInt16()
        {
            return this.byteValue;
        }

        public override Int32 AsInt32()
        {
            return this.byteValue;
        }

        public override Object GetRawValue()
        {
            return this.byteValue;
        }

        /// <summary>
        /// 将当前值提升为 32 位有符号整数。
        /// </summary>
        public override AccessorBase AsPrimitive()
        {
            // A Byte always fits in Int32, so the promoted value equals the stored byte exactly.
            return new Int32Value(this.AsInt32());
        }

        public override StackValue Copy()
        {
            return new ByteLiteral(this.byteValue);
        }

        public override Int16 AsInt16()
        {
            // Every Byte value fits in Int16, so the conversion is implicit and exact.
            return this.byteValue;
        }

        public override void SetRawValue(Object value)
        {
            // Convert.ToByte throws OverflowException for numbers outside 0..255, such as 256 or
            // -1, instead of wrapping them.
            this.byteValue = Convert.ToByte(value);
        }

        public override SByte AsSByte()
        {
            // Bytes from 128 to 255 are reinterpreted as negative, so 200 gives -56.
            return (SByte)this.byteValue;
        }

        public override Byte AsByte()
        {
            return this.byteValue;
        }

        public override Type GetValueType()
        {
            return typeof(Byte);
        }
    }

    /// <summary>
    /// 封装 <see cref="SByte"/> 类型的动态值。
    /// </summary>
    private sealed partial class SByteLiteral : StackValue
    {
        // 动态值
        private SByte sbyteValue;

        /// <summary>
        /// 使用 <see cref="SByte"/> 类型的值初始化 <see cref="SByteLiteral"/> 类的新实例。
        /// </summary>
        /// <param name="value">用于初始化动态类型的值。</param>
        public SByteLiteral(SByte value)
        {
            this.sbyteValue = value;
        }

        /// <summary>
        /// 将当前值提升为 32 位有符号整数。
        /// </summary>
        public override AccessorBase AsPrimitive()
        {
            return new Int32Value(this.AsInt32());
        }

        public override Byte AsByte()
        {
            // The bits are reinterpreted, so -1 gives 255 and -128 gives 128.
            return (Byte)this.sbyteValue;
        }

        public override void SetRawValue(Object value)
        {
            // Convert.ToSByte accepts only -128..127 and throws OverflowException for anything
            // outside that range.
            this.sbyteValue = Convert.ToSByte(value);
        }

        public override Type GetValueType()
        {
            return typeof(SByte);
        }

        public override UInt32 AsUInt32()
        {
            // The value is sign-extended before it is reinterpreted, so -1 gives 4294967295.
            return (UInt32)this.sbyteValue;
        }

        public override SByte AsSByte()
        {
            return this.sbyteValue;
        }

        public override Int32 AsInt32()
        {
            // Widening keeps the sign, so -5 stays -5.
            return this.sbyteValue;
        }

        public override Int16 AsInt16()
        {
            return this.sbyteValue;
        }

        public override UInt16 AsUInt16()
        {
            // Negative values wrap the same way as in AsUInt32, so -1 gives 65535.
            return (UInt16)this.sbyteValue;
        }

        public override Object GetRawValue()
        {
            return this.sbyteValue;
        }

        public override StackValue Copy()
        {
            return new SByteLiteral(this.sbyteValue);
        }
    }

    /// <summary>
    /// 封装 <see cref="UInt32"/> 类型的动态值。
    /// </summary>
    private sealed partial class UInt32Value : StackValue
    {
        // 动态值
        private UInt32 uintValue;

        /// <summary>
        /// 使用 <see cref="UInt32"/> 类型的值初始化 <see cref="UInt32Value"/> 类的新实例。
        /// </summary>
        /// <param name="value">用于初始化动态类型的值。</param>
        public UInt32Value(UInt32 value)
        {
            this.uintValue = value;
        }

        public override void SetRawValue(Object value)
        {
            // Convert.ToUInt32 throws OverflowException for negative or too-large input instead of
            // wrapping it.
            this.uintValue = Convert.ToUInt32(value);
        }

        public override Object GetRawValue()
        {
            return this.uintValue;
        }

        public override UInt32 AsUInt32()
        {
            return this.uintValue;
        }

        public override Int16 AsInt16()
        {
            // Only the low 16 bits survive, so 70000 gives 4464.
            return (Int16)this.uintValue;
        }

        public override UInt16 AsUInt16()
        {
            return (UInt16)this.uintValue;
        }

        public override StackValue Copy()
        {
            return new UInt32Value(this.uintValue);
        }

        public override Byte AsByte()
        {
            return (Byte)this.uintValue;
        }

        public override Int32 AsInt32()
        {
            // Values above Int32.MaxValue are reinterpreted as negative, so 3000000000 gives
            // -1294967296.
            return (Int32)this.uintValue;
        }

        public override SByte AsSByte()
        {
            return (SByte)this.uintValue;
        }

        /// <summary>
        /// 将当前值提升为 32 位有符号整数。
        /// </summary>
        public override AccessorBase AsPrimitive()
        {
            // Promotion goes through AsInt32, so large unsigned values become negative Int32Value
            // results; for example 4294967295 becomes -1.
            return new Int32Value(this.AsInt32());
        }
    }

    /// <summary>
    /// 封装 <see cref="UInt64"/> 类型的动态值。
    /// </summary>
    private sealed class UInt64Value : StackValue
    {
        // 动态值
        private UInt64 ulongValue;

        /// <summary>
        /// 使用 <see cref="UInt64"/> 类型的值初始化 <see cref="UInt64Value"/> 类的新实例。
        /// </summary>
        /// <param name="value">用于初始化动态类型的值。</param>
        public UInt64Value(UInt64 value)
        {
            this.ulongValue = value;
        }

        public override StackValue Copy()
        {
            return new UInt64Value(this.ulongValue);
        }

        public override Int64 AsInt64()
        {
            // Values above Int64.MaxValue wrap to negative, so 18446744073709551615 gives -1.
            return (Int64)this.ulongValue;
        }

        public override Int32 AsInt32()
        {
            // Only the low 32 bits are kept, so 4294967296 gives 0.
            return (Int32)this.ulongValue;
        }

        public override Type GetValueType()
        {
            return typeof(UInt64);
        }

        public override Object GetRawValue()
        {
            return this.ulongValue;
        }

        public override Byte AsByte()
        {
            return (Byte)this.ulongValue;
        }

        /// <summary>
        /// 将当前值提升为 64 位有符号整数。
        /// </summary>
        public override AccessorBase AsPrimitive()
        {
            // The value is promoted to 64 bits because AsInt32 would drop the upper half. It still
            // passes through AsInt64, so values above Int64.MaxValue arrive negative.
            return new Int64Value(this.AsInt64());
        }

        public override UInt64 AsUInt64()
        {
            return this.ulongValue;
        }

        public override void SetRawValue(Object value)
        {
            // Convert.ToUInt64 throws OverflowException for negative input instead of wrapping it.
            this.ulongValue = Convert.ToUInt64(value);
        }

        public override SByte AsSByte()
        {
            return (SByte)this.ulongValue;
        }

        public override UInt32 AsUInt32()
        {
            return (UInt32)this.ulongValue;
        }

        public override UInt16 AsUInt16()
        {
            return (UInt16)this.ulongValue;
        }

        public override Int16 AsInt16()
        {
            return (Int16)this.ulongValue;
        }
    }

    /// <summary>
    /// 封装 <see cref="Object"/> 类型的动态值。
    /// </summary>
    private sealed class ObjectValue : AccessorBase
    {
        /// <summary>
        /// 实例值。
        /// </summary>
        private Object objectValue;

        /// <summary>
        /// 使用 <see cref="Object"/> 类型的值初始化 <see cref="ObjectValue"/> 类的新实例。
        /// </summary>
        /// <param name="value">用于初始化动态类型的值。</param>
        public ObjectValue(Object value)
        {
            // Any reference or boxed value is stored unchanged, including null.
            this.objectValue = value;
        }

        public override TypeCode GetTypeCode()
        {
            // The result is Object whatever the runtime type is, so a boxed Int32 stored here
            // still reports Object.
            return TypeCode.Object;
        }

        public override Object GetRawValue()
        {
            return this.objectValue;
        }

        /// <summary>
        /// 实例值不为空时为真。
        /// </summary>
        public override Boolean AsBoolean()
        {
            // Only null is tested, so a stored boxed false or a boxed zero still counts as true.
            return this.objectValue != null;
        }

        /// <summary>
        /// 按引用比较两个动态值。
        /// </summary>
        /// <param name="left">第一个动态实例。</param>
        /// <param name="right">第二个动态实例。</param>
        /// <returns>相同引用返回 <c>64</c>；否则第二个值不为空返回 <c>32</c>，为空返回 <c>1</c>。</returns>
        public static StackValue Compare(StackValue left, StackValue right)
        {
            // The raw values of any two wrappers are compared. Value wrappers return a freshly
            // boxed object from GetRawValue, so two numeric wrappers with equal contents do not
            // compare as identical here.
            Object leftValue = left.GetRawValue();
            Object rightValue = right.GetRawValue();
            Int32 flags;
            // == on Object operands compares references, and two nulls are equal, which gives 64.
            if (leftValue == rightValue)
            {
                flags = 64;
            }
            else
            {
                // For unequal references the result depends only on the right side: a null right
                // value gives 1 and a non-null right value gives 32, even when the left value is
                // null.
                flags = rightValue != null ? 32 : 1;
            }
            return new Int32Value(flags);
        }

        public override void SetRawValue(Object value)
        {
            this.objectValue = value;
        }

        public override Type GetValueType()
        {
            return typeof(Object);
        }

        public override StackValue Copy()
        {
            // Only the wrapper is new; both instances refer to the same stored object.
            return new ObjectValue(this.objectValue);
        }
    }

    /// <summary>
    /// 为指针类型实现值封装。
    /// </summary>
    private sealed partial class PointerValue : AccessorBase
    {
        // 指针类型
        private Type pointerType;

        // 内部动态实例
        private StackValue innerValue;

        // 装箱的指针对象
        private Object boxedValue;

        /// <summary>
        /// 使用装箱的指针和指针类型初始化 <see cref="PointerValue"/> 类的新实例。
        /// </summary>
        /// <param name="value">装箱的指针，可以为空。</param>
        /// <param name="pointerType">指针类型。</param>
        public PointerValue(Object value, Type pointerType)
        {
            this.pointerType = pointerType;
            // Both the constructor and later updates go through SetRawValue, so the boxed pointer
            // and its integer view are always set together.
            this.SetRawValue(value);
        }

        public override Object GetRawValue()
        {
            // The boxed pointer object is returned as it was supplied, not as its integer address,
            // and null stays null.
            return this.boxedValue;
        }

        /// <summary>
        /// Both fields must change together. boxedValue backs GetRawValue and Copy, and
        /// innerValue backs every numeric conversion.
        /// </summary>
        public override void SetRawValue(Object value)
        {
            this.boxedValue = value;
            this.innerValue = FromPointer(value);
        }

        public override UInt32 AsUInt32()
        {
            // The conversions here delegate to innerValue, which holds the address as an
            // Int32Value on 4-byte-pointer processes and as an Int64Value otherwise.
            return this.innerValue.AsUInt32();
        }

        public override Int64 AsInt64()
        {
            return this.innerValue.AsInt64();
        }

        public override UInt64 AsUInt64()
        {
            return this.innerValue.AsUInt64();
        }

        public override Int32 AsInt32()
        {
            return this.innerValue.AsInt32();
        }

        public override Double AsDouble()
        {
            return this.innerValue.AsDouble();
        }

        public override Boolean AsBoolean()
        {
            // A null boxed pointer was stored as address 0, so this reads the truth of that
            // integer.
            return this.innerValue.AsBoolean();
        }

        /// <summary>
        /// 比较两个动态实例的大小。
        /// </summary>
        /// <param name="left">第一个动态实例。</param>
        /// <param name="right">第二个动态实例。</param>
        /// <param name="isUnsigned">为真时按无符号整数比较，否则按有符号整数比较。</param>
        /// <returns>相等返回 <c>64</c>，小于返回 <c>32</c>，大于返回 <c>1</c>。</returns>
        public static StackValue CompareOrdered(StackValue left, StackValue right, Boolean isUnsigned)
        {
            PointerValue pointer;
            // At least one operand must be a PointerValue; when neither is, this cast throws
            // InvalidCastException. The width used below comes from this operand, not from the
            // other one.
            if (left is PointerValue)
            {
                pointer = (PointerValue)left;
            }
            else
            {
                pointer = (PointerValue)right;
            }

            Int32 flags;
            // The width comes from the process pointer size, not from the operand types. On a
            // 64-bit process both sides are read through AsInt64 or AsUInt64, even when the other
            // side is a 32-bit wrapper.
            if (pointer.GetTypeCode() == TypeCode.UInt32)
            {
                // Signedness matters when the high bit is set. With 32-bit pointers, 0x80000000
                // against 0x10 gives 1 when compared as unsigned but 32 when compared as signed.
                if (isUnsigned)
                {
                    UInt32 x = left.AsUInt32();
                    UInt32 y = right.AsUInt32();
                    if (x == y)
                    {
                        flags = 64;
                    }
                    else
                    {
                        flags = x < y ? 32 : 1;
                    }
                }
                else
                {
                    Int32 x = left.AsInt32();
                    Int32 y = right.AsInt32();
                    if (x == y)
                    {
                        flags = 64;
                    }
                    else
                    {
                        flags = x < y ? 32 : 1;
                    }
                }
            }
            else
            {
                if (isUnsigned)
                {
                    UInt64 x = left.AsUInt64();
                    UInt64 y = right.AsUInt64();
                    if (x == y)
                    {
                        flags = 64;
                    }
                    else
                    {
                        flags = x < y ? 32 : 1;
                    }
                }
                else
                {
                    // For example, with 64-bit pointers a signed compare of 0x10 against 0x20
                    // gives 32.
                    Int64 x = left.AsInt64();
                    Int64 y = right.AsInt64();
                    if (x == y)
                    {
                        flags = 64;
                    }
                    else
                    {
                        flags = x < y ? 32 : 1;
                    }
                }
            }
            return new Int32Value(flags);
        }

        public override Single AsSingle()
        {
            return this.innerValue.AsSingle();
        }

        public override StackValue Copy()
        {
            // Building a new instance recomputes the integer view from the same boxed pointer and
            // keeps the same pointer type.
            return new PointerValue(this.boxedValue, this.pointerType);
        }

        /// <summary>
        /// 按当前进程的指针大小返回类型代码。
        /// </summary>
        public override TypeCode GetTypeCode()
        {
            // Any size other than 4 reports UInt64. This matches FromPointer, which builds an
            // Int64Value in those same cases.
            if (IntPtr.Size != 4)
            {
                return TypeCode.UInt64;
            }
            return TypeCode.UInt32;
        }

        public override Type GetValueType()
        {
            return this.pointerType;
        }

        /// <summary>
        /// 计算两个动态实例之差，并以指针类型返回结果。
        /// </summary>
        /// <param name="left">被减数。</param>
        /// <param name="right">减数。</param>
        /// <param name="checkOverflow">为真时在溢出时引发异常。</param>
        /// <param name="isUnsigned">为真时按无符号整数计算，否则按有符号整数计算。</param>
        /// <returns>封装差值的指针实例。</returns>
        public static unsafe StackValue Difference(StackValue left, StackValue right, Boolean checkOverflow, Boolean isUnsigned)
        {
            PointerValue pointer;
            // As in CompareOrdered, at least one operand must be a PointerValue or the cast
            // throws.
            if (left is PointerValue)
            {
                pointer = (PointerValue)left;
            }
            else
            {
                pointer = (PointerValue)right;
            }

            IntPtr result;
            // The width is chosen the same way as in CompareOrdered, from the pointer size and not
            // from the operands.
            if (pointer.GetTypeCode() == TypeCode.UInt32)
            {
                Int32 difference;
                if (isUnsigned)
                {
                    UInt32 x = left.AsUInt32();
                    UInt32 y = right.AsUInt32();
                    if (checkOverflow)
                    {
                        // Only the subtraction is checked, so it throws OverflowException when y
                        // is greater than x. The cast to Int32 sits outside the checked block, so
                        // 4294967295 minus 0 becomes -1 without throwing.
                        difference = (Int32)checked(x - y);
                    }
                    else
                    {
                        // With no overflow check, 5 minus 8 wraps to 4294967293, and the cast
                        // turns that into -3.
                        difference = (Int32)(x - y);
                    }
                }
                else
                {
                    Int32 x = left.AsInt32();
                    Int32 y = right.AsInt32();
                    if (checkOverflow)
                    {
                        // A signed underflow such as Int32.MinValue minus 1 throws
                        // OverflowException here.
                        difference = checked(x - y);
                    }
                    else
                    {
                        difference = x - y;
                    }
                }
                // This branch runs only when pointers are 4 bytes, so the Int32 difference fits
                // the IntPtr directly.
                result = new IntPtr(difference);
            }
            else
            {
                Int64 difference;
                if (isUnsigned)
                {
                    UInt64 x = left.AsUInt64();
                    UInt64 y = right.AsUInt64();
                    if (checkOverflow)
                    {
                        // The 64-bit unsigned path follows the 32-bit one: y greater than x
                        // throws, and the cast to Int64 wraps results above Int64.MaxValue.
                        difference = (Int64)checked(x - y);
                    }
                    else
                    {
                        difference = (Int64)(x - y);
                    }
                }
                else
                {
                    Int64 x = left.AsInt64();
                    Int64 y = right.AsInt64();
                    if (checkOverflow)
                    {
                        difference = checked(x - y);
                    }
                    else
                    {
                        difference = x - y;
                    }
                }
                // This branch is reached only when IntPtr.Size is not 4, so the IntPtr is wide
                // enough for the Int64 difference.
                result = new IntPtr(difference);
            }

            // The difference is reinterpreted as an address and boxed with the pointer operand's
            // type, so the result is a pointer even when the other operand was a plain integer.
            // Pointer.Box throws ArgumentException if that type is not a pointer type.
            Object boxed = Pointer.Box(result.ToPointer(), pointer.GetValueType());
            return new PointerValue(boxed, pointer.GetValueType());
        }

        /// <summary>
        /// 将装箱的指针转换为整数动态值。
        /// </summary>
        /// <param name="value">装箱的指针，可以为空。</param>
        /// <returns>按指针大小封装的整数动态值。</returns>
        private static unsafe StackValue FromPointer(Object value)
        {
            // Pointer.Unbox reads the address out of a System.Reflection.Pointer box and throws
            // ArgumentException for any other object. A null value becomes address zero instead.
            IntPtr address = value != null ? new IntPtr(Pointer.Unbox(value)) : IntPtr.Zero;
            if (IntPtr.Size == 4)
            {
                // ToInt32 is exact here because the IntPtr is 4 bytes wide.
                return new Int32Value(address.ToInt32());
            }
            return new Int64Value(address.ToInt64());
        }
    }
}
