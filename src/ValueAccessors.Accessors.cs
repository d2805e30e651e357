/*
 * Wraps single values behind a common accessor type so callers can read them at any primitive
 * width, convert them with range checks, copy them and write them back. The IntPtr, UIntPtr and
 * enum wrappers keep the raw value together with an inner Int32Value or Int64Value, and forward
 * most conversions to that inner value. The inner value is picked by IntPtr.Size or by the enum's
 * underlying type, and SetRawValue rebuilds it, which is why each constructor calls SetRawValue.
 * PointerAccessor reads and writes unmanaged memory at a fixed address through Marshal, and
 * CursorFieldAccessor reads and moves the position of a Cursor held in a field. Fragment groups
 * CallFrame records under a minimum/maximum range and sorts by that range.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;

public partial class ValueAccessors
{
	private sealed partial class MethodAccessor : AccessorBase
	{
		/// <summary>
		/// The wrapped method; it may be null, and AsBoolean reports whether it is.
		/// </summary>
		private MethodBase methodBase;

		public MethodAccessor(MethodBase method)
		{
			methodBase = method;
		}

		public override object GetRawValue()
		{
			return methodBase;
		}

		/// <summary>
		/// A value that is not a MethodBase throws on the cast.
		/// </summary>
		public override void SetRawValue(object value)
		{
			methodBase = (MethodBase)value;
		}

		/// <summary>
		/// The copy shares the same MethodBase reference; only the accessor is new.
		/// </summary>
		public override StackValue Copy()
		{
			return new MethodAccessor(methodBase);
		}

		public override bool AsBoolean()
		{
			return methodBase != null;
		}

		/// <summary>
		/// Returns the native entry point through the runtime method handle; a null methodBase
		/// throws NullReferenceException here.
		/// </summary>
		public override IntPtr AsIntPtr()
		{
			return methodBase.MethodHandle.GetFunctionPointer();
		}
	}

	/// <summary>
	/// Signed 64-bit value. The As* narrowing methods use plain casts, which keep only the low bits
	/// in an unchecked context, so 0x1_0000_0005 gives 5 from AsInt32. ConvertTo is the
	/// range-checked path.
	/// </summary>
	private sealed class Int64Value : AccessorBase
	{
		private long longValue;

		public override byte AsByte()
		{
			return (byte)longValue;
		}

		public override TypeCode GetTypeCode()
		{
			return TypeCode.Int64;
		}

		public override object GetRawValue()
		{
			return longValue;
		}

		public override int AsInt32()
		{
			return (int)longValue;
		}

		/// <summary>
		/// isUnsigned reads the 64 bits as a ulong before the checked cast. For example, longValue
		/// -1 converted to Int64 gives -1 when signed but throws OverflowException when unsigned,
		/// because it becomes 18446744073709551615. Converted to Byte it throws either way.
		/// </summary>
		public override object ConvertTo(Type type, bool isUnsigned)
		{
			if (type == typeof(IntPtr))
			{
				// The unsigned reading must still fit in a long, or OverflowException is thrown.
				return new IntPtr(isUnsigned ? checked((long)(ulong)longValue) : longValue);
			}
			if (type == typeof(UIntPtr))
			{
				// A signed negative value throws here, while the unsigned reading keeps the raw
				// bits.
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
				// The unsigned UInt16 path first drops to the low 32 bits through uint, so only
				// those bits are range-checked: 0x1_0000_0005 becomes 5 and passes.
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
				// The unsigned reading turns -1 into about 1.8446744073709552E19 instead of -1.0.
				return isUnsigned ? (double)(ulong)longValue : (double)longValue;
			default:
				// Single, Char, Boolean, Decimal and every other type code not listed above end
				// here.
				throw new ArgumentException();
			}
		}

		/// <summary>
		/// The count is masked to 0–63, so a count of 64 leaves the value unchanged and 65 shifts
		/// by 1. The result is always a new Int64Value.
		/// </summary>
		public static StackValue ShiftLeft(StackValue left, StackValue right)
		{
			long value = left.AsInt64();
			int count = right.AsInt32();
			return new Int64Value(value << (count & 63));
		}

		public override short AsInt16()
		{
			return (short)longValue;
		}

		/// <summary>
		/// In a 32-bit process the value is cut to its low 32 bits and sign-extended first, because
		/// new IntPtr(long) throws OverflowException there for values outside the int range.
		/// </summary>
		public override IntPtr AsIntPtr()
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

		public override double AsDouble()
		{
			return longValue;
		}

		/// <summary>
		/// A long converts to float implicitly, so large values lose low-order digits.
		/// </summary>
		public override float AsSingle()
		{
			return longValue;
		}

		public override ulong AsUInt64()
		{
			return (ulong)longValue;
		}

		public override ushort AsUInt16()
		{
			return (ushort)longValue;
		}

		public override uint AsUInt32()
		{
			return (uint)longValue;
		}

		/// <summary>
		/// Convert.ToInt64 accepts any IConvertible value and gives 0 for null. It throws for
		/// values that don't fit, such as ulong.MaxValue, and for values it can't convert.
		/// </summary>
		public override void SetRawValue(object value)
		{
			longValue = Convert.ToInt64(value);
		}

		public override long AsInt64()
		{
			return longValue;
		}

		public Int64Value(long value)
		{
			longValue = value;
		}

		public override StackValue Copy()
		{
			return new Int64Value(longValue);
		}

		public override sbyte AsSByte()
		{
			return (sbyte)longValue;
		}

		/// <summary>
		/// In a 32-bit process the low 32 bits are zero-extended so the UIntPtr constructor gets a
		/// value that fits: -1 becomes 0xFFFFFFFF. In a 64-bit process -1 becomes ulong.MaxValue.
		/// </summary>
		public override UIntPtr AsUIntPtr()
		{
			long value = UIntPtr.Size == 4 ? (uint)longValue : longValue;
			return new UIntPtr((ulong)value);
		}
	}

	private sealed partial class IntPtrAccessor : AccessorBase
	{
		/// <summary>
		/// Integer view of address; SetRawValue rebuilds it together with address so the two stay
		/// in step.
		/// </summary>
		private StackValue accessor;

		private IntPtr address;

		/// <summary>
		/// Routed through SetRawValue so that both address and accessor are set.
		/// </summary>
		public IntPtrAccessor(IntPtr value)
		{
			SetRawValue(value);
		}

		public override uint AsUInt32()
		{
			return accessor.AsUInt32();
		}

		public override int AsInt32()
		{
			return accessor.AsInt32();
		}

		public override TypeCode GetTypeCode()
		{
			return accessor.GetTypeCode();
		}

		public override ulong AsUInt64()
		{
			return accessor.AsUInt64();
		}

		public override IntPtr AsIntPtr()
		{
			return address;
		}

		public override StackValue Copy()
		{
			return new IntPtrAccessor(address);
		}

		public override ushort AsUInt16()
		{
			return accessor.AsUInt16();
		}

		public override double AsDouble()
		{
			return accessor.AsDouble();
		}

		/// <summary>
		/// Width follows the process pointer size, so in a 32-bit process every forwarded
		/// conversion sees a 32-bit Int32Value.
		/// </summary>
		private static StackValue CreateFromIntPtr(IntPtr value)
		{
			if (IntPtr.Size == 4)
			{
				return new Int32Value(value.ToInt32());
			}
			return new Int64Value(value.ToInt64());
		}

		public override sbyte AsSByte()
		{
			return accessor.AsSByte();
		}

		public override unsafe void* AsPointer()
		{
			return address.ToPointer();
		}

		public override float AsSingle()
		{
			return accessor.AsSingle();
		}

		public override object ConvertTo(Type type, bool isUnsigned)
		{
			return accessor.ConvertTo(type, isUnsigned);
		}

		public override long AsInt64()
		{
			return accessor.AsInt64();
		}

		public override UIntPtr AsUIntPtr()
		{
			return accessor.AsUIntPtr();
		}

		/// <summary>
		/// The reported type is IntPtr, while GetTypeCode reports the inner Int32 or Int64 code.
		/// </summary>
		public override Type GetValueType()
		{
			return typeof(IntPtr);
		}

		public override bool AsBoolean()
		{
			return address != IntPtr.Zero;
		}

		public override byte AsByte()
		{
			return accessor.AsByte();
		}

		public override object GetRawValue()
		{
			return address;
		}

		public override short AsInt16()
		{
			return accessor.AsInt16();
		}

		/// <summary>
		/// Unboxing throws InvalidCastException for anything other than a boxed IntPtr, and
		/// NullReferenceException for null.
		/// </summary>
		public override void SetRawValue(object value)
		{
			address = (IntPtr)value;
			accessor = CreateFromIntPtr(address);
		}
	}

	private sealed partial class UIntPtrAccessor : AccessorBase
	{
		/// <summary>
		/// Signed integer view of handle; it is rebuilt together with handle in SetRawValue.
		/// </summary>
		private StackValue accessor;

		private UIntPtr handle;

		public UIntPtrAccessor(UIntPtr value)
		{
			SetRawValue(value);
		}

		public override object GetRawValue()
		{
			return handle;
		}

		public override short AsInt16()
		{
			return accessor.AsInt16();
		}

		public override bool AsBoolean()
		{
			return handle != UIntPtr.Zero;
		}

		public override TypeCode GetTypeCode()
		{
			return accessor.GetTypeCode();
		}

		public override float AsSingle()
		{
			return accessor.AsSingle();
		}

		public override void SetRawValue(object value)
		{
			handle = (UIntPtr)value;
			accessor = CreateFromUIntPtr(handle);
		}

		public override double AsDouble()
		{
			return accessor.AsDouble();
		}

		/// <summary>
		/// The bits are reinterpreted as signed. On a 64-bit process, 0xFFFFFFFFFFFFFFFF becomes
		/// Int64Value -1, so AsInt64 gives -1 while AsUInt64 gives back the full value; on a 32-bit
		/// process, 0xFFFFFFFF becomes Int32Value -1.
		/// </summary>
		private static StackValue CreateFromUIntPtr(UIntPtr value)
		{
			if (IntPtr.Size == 4)
			{
				return new Int32Value((int)value.ToUInt32());
			}
			return new Int64Value((long)value.ToUInt64());
		}

		public override byte AsByte()
		{
			return accessor.AsByte();
		}

		/// <summary>
		/// Forwarded to the signed inner value, so a handle with its top bit set comes out
		/// negative.
		/// </summary>
		public override IntPtr AsIntPtr()
		{
			return accessor.AsIntPtr();
		}

		public override uint AsUInt32()
		{
			return accessor.AsUInt32();
		}

		public override object ConvertTo(Type type, bool isUnsigned)
		{
			return accessor.ConvertTo(type, isUnsigned);
		}

		public override UIntPtr AsUIntPtr()
		{
			return handle;
		}

		public override StackValue Copy()
		{
			return new UIntPtrAccessor(handle);
		}

		public override int AsInt32()
		{
			return accessor.AsInt32();
		}

		public override unsafe void* AsPointer()
		{
			return handle.ToPointer();
		}

		public override long AsInt64()
		{
			return accessor.AsInt64();
		}

		public override sbyte AsSByte()
		{
			return accessor.AsSByte();
		}

		public override ushort AsUInt16()
		{
			return accessor.AsUInt16();
		}

		public override ulong AsUInt64()
		{
			return accessor.AsUInt64();
		}
	}

	private sealed partial class EnumAccessor : AccessorBase
	{
		/// <summary>
		/// Integer view of enumValue, built by CreateFromEnum in SetRawValue.
		/// </summary>
		private StackValue inner;

		private Enum enumValue;

		public EnumAccessor(Enum value)
		{
			SetRawValue(value);
		}

		public override long AsInt64()
		{
			return inner.AsInt64();
		}

		public override StackValue Copy()
		{
			return new EnumAccessor(enumValue);
		}

		public override double AsDouble()
		{
			return inner.AsDouble();
		}

		public override Type GetValueType()
		{
			return enumValue.GetType();
		}

		public override sbyte AsSByte()
		{
			return inner.AsSByte();
		}

		public override TypeCode GetTypeCode()
		{
			return inner.GetTypeCode();
		}

		public override float AsSingle()
		{
			return inner.AsSingle();
		}

		/// <summary>
		/// The width is picked by pointer size, and the value is routed through this class's
		/// AsInt32 or AsInt64, which forward to inner.
		/// </summary>
		public override IntPtr AsIntPtr()
		{
			long value;
			if (IntPtr.Size != 4)
			{
				value = AsInt64();
			}
			else
			{
				value = AsInt32();
			}
			return new IntPtr(value);
		}

		/// <summary>
		/// Null is rejected with ArgumentException before the cast; a non-Enum value throws
		/// InvalidCastException from the cast.
		/// </summary>
		public override void SetRawValue(object value)
		{
			if (value == null)
			{
				throw new ArgumentException();
			}
			enumValue = (Enum)value;
			inner = CreateFromEnum(enumValue);
		}

		public override int AsInt32()
		{
			return inner.AsInt32();
		}

		/// <summary>
		/// Resolve is handed to the inner integer value rather than to this enum wrapper.
		/// </summary>
		public override StackValue Resolve()
		{
			return inner.Resolve();
		}

		public override UIntPtr AsUIntPtr()
		{
			ulong value;
			if (IntPtr.Size != 4)
			{
				value = AsUInt64();
			}
			else
			{
				value = AsUInt32();
			}
			return new UIntPtr(value);
		}

		public override uint AsUInt32()
		{
			return inner.AsUInt32();
		}

		public override ulong AsUInt64()
		{
			return inner.AsUInt64();
		}

		public override object ConvertTo(Type type, bool isUnsigned)
		{
			return inner.ConvertTo(type, isUnsigned);
		}

		public override object GetRawValue()
		{
			return enumValue;
		}

		/// <summary>
		/// Underlying types of up to 32 bits become Int32Value. Unsigned ones pass through uint and
		/// are reinterpreted, so a UInt32 enum value of 4294967295 becomes -1, while a Byte value
		/// of 200 stays 200. UInt64 is likewise reinterpreted as long, and any other type code
		/// throws.
		/// </summary>
		private static StackValue CreateFromEnum(Enum value)
		{
			switch (value.GetTypeCode())
			{
			case TypeCode.SByte:
			case TypeCode.Int16:
			case TypeCode.Int32:
				return new Int32Value(Convert.ToInt32(value));
			case TypeCode.Byte:
			case TypeCode.UInt16:
			case TypeCode.UInt32:
				return new Int32Value((int)Convert.ToUInt32(value));
			case TypeCode.Int64:
				return new Int64Value(Convert.ToInt64(value));
			case TypeCode.UInt64:
				return new Int64Value((long)Convert.ToUInt64(value));
			default:
				throw new InvalidOperationException();
			}
		}

		public override short AsInt16()
		{
			return inner.AsInt16();
		}

		public override byte AsByte()
		{
			return inner.AsByte();
		}

		public override ushort AsUInt16()
		{
			return inner.AsUInt16();
		}
	}

	/// <summary>
	/// Shared base for the memory-backed accessors below; it adds no members.
	/// </summary>
	private abstract class MemoryAccessorBase : AccessorBase
	{
	}

	/// <summary>
	/// Each As* method reads from address at call time with a width set by the method, not by
	/// elementType: AsInt64 reads 8 bytes and AsByte reads 1. The address must stay valid and hold
	/// that many bytes.
	/// </summary>
	private sealed class PointerAccessor : MemoryAccessorBase
	{
		private Type elementType;

		private IntPtr address;

		public PointerAccessor(IntPtr address, Type elementType)
		{
			this.address = address;
			this.elementType = elementType;
		}

		public override long AsInt64()
		{
			return Marshal.ReadInt64(address);
		}

		public override sbyte AsSByte()
		{
			// The raw byte is reinterpreted, so 0xFF gives -1.
			return unchecked((sbyte)Marshal.ReadByte(address));
		}

		public override ushort AsUInt16()
		{
			return unchecked((ushort)Marshal.ReadInt16(address));
		}

		public override IntPtr AsIntPtr()
		{
			long value;
			if (IntPtr.Size != 4)
			{
				value = Marshal.ReadInt64(address);
			}
			else
			{
				value = Marshal.ReadInt32(address);
			}
			return new IntPtr(value);
		}

		public override uint AsUInt32()
		{
			return unchecked((uint)Marshal.ReadInt32(address));
		}

		public override Type GetValueType()
		{
			return typeof(Pointer);
		}

		/// <summary>
		/// The 4 bytes are reinterpreted as an IEEE single through a byte array, not converted
		/// numerically: the bits 0x3F800000 give 1.0f.
		/// </summary>
		public override float AsSingle()
		{
			return BitConverter.ToSingle(BitConverter.GetBytes(Marshal.ReadInt32(address)), 0);
		}

		/// <summary>
		/// Value element types, primitives included, are written whole by StructureToPtr without
		/// releasing the old contents. The switch below runs only when elementType is not a value
		/// type.
		/// </summary>
		public override void SetRawValue(object value)
		{
			if (value == null)
			{
				throw new ArgumentException();
			}
			if (elementType.IsValueType)
			{
				Marshal.StructureToPtr(value, address, false);
				return;
			}
			// The width written follows the runtime type of value, not elementType: a boxed Int16
			// writes 2 bytes.
			switch (Type.GetTypeCode(value.GetType()))
			{
			case TypeCode.Char:
				Marshal.WriteInt16(address, Convert.ToChar(value));
				return;
			case TypeCode.SByte:
				Marshal.WriteByte(address, unchecked((byte)Convert.ToSByte(value)));
				return;
			case TypeCode.Byte:
				Marshal.WriteByte(address, Convert.ToByte(value));
				return;
			case TypeCode.Int16:
				Marshal.WriteInt16(address, Convert.ToInt16(value));
				return;
			case TypeCode.UInt16:
				Marshal.WriteInt16(address, unchecked((short)Convert.ToUInt16(value)));
				return;
			case TypeCode.Int32:
				Marshal.WriteInt32(address, Convert.ToInt32(value));
				return;
			case TypeCode.UInt32:
				Marshal.WriteInt32(address, unchecked((int)Convert.ToUInt32(value)));
				return;
			case TypeCode.Int64:
				Marshal.WriteInt64(address, Convert.ToInt64(value));
				return;
			case TypeCode.UInt64:
				Marshal.WriteInt64(address, unchecked((long)Convert.ToUInt64(value)));
				return;
			case TypeCode.Single:
				// Floating-point values are stored as their bit patterns, which matches how
				// AsSingle and AsDouble read them.
				Marshal.WriteInt32(address, BitConverter.ToInt32(BitConverter.GetBytes(Convert.ToSingle(value)), 0));
				return;
			case TypeCode.Double:
				Marshal.WriteInt64(address, BitConverter.ToInt64(BitConverter.GetBytes(Convert.ToDouble(value)), 0));
				return;
			}
			// Boolean, Decimal, String and any other type code not matched above end here.
			throw new ArgumentException();
		}

		public override byte AsByte()
		{
			return Marshal.ReadByte(address);
		}

		public override ulong AsUInt64()
		{
			return unchecked((ulong)Marshal.ReadInt64(address));
		}

		public override UIntPtr AsUIntPtr()
		{
			long value;
			if (IntPtr.Size != 4)
			{
				value = Marshal.ReadInt64(address);
			}
			else
			{
				// In a 32-bit process the word is zero-extended through uint before it is widened.
				value = unchecked((uint)Marshal.ReadInt32(address));
			}
			return new UIntPtr(unchecked((ulong)value));
		}

		/// <summary>
		/// Only value element types can be read back as an object; any other element type throws.
		/// </summary>
		public override object GetRawValue()
		{
			if (elementType.IsValueType)
			{
				return Marshal.PtrToStructure(address, elementType);
			}
			throw new InvalidOperationException();
		}

		public override double AsDouble()
		{
			return BitConverter.ToDouble(BitConverter.GetBytes(Marshal.ReadInt64(address)), 0);
		}

		public override StackValue Copy()
		{
			return new PointerAccessor(address, elementType);
		}

		public override short AsInt16()
		{
			return Marshal.ReadInt16(address);
		}

		/// <summary>
		/// No single type code describes raw memory, so Empty is reported.
		/// </summary>
		public override TypeCode GetTypeCode()
		{
			return TypeCode.Empty;
		}

		public override int AsInt32()
		{
			return Marshal.ReadInt32(address);
		}

		/// <summary>
		/// Reads 2 bytes, the same width that SetRawValue writes for a Char.
		/// </summary>
		public override char AsChar()
		{
			return (char)Marshal.ReadInt16(address);
		}
	}

	private sealed partial class CallFrame
	{
		private int offset;

		private int length;

		private byte flags;

		/// <summary>
		/// The flags, offset and length are fixed at construction; this type only exposes getters.
		/// </summary>
		public CallFrame(byte flags, int offset, int length)
		{
			this.flags = flags;
			this.offset = offset;
			this.length = length;
		}

		public int GetLength()
		{
			return length;
		}

		public int GetOffset()
		{
			return offset;
		}

		public byte GetFlags()
		{
			return flags;
		}
	}

	/// <summary>
	/// A minimum/maximum range with the CallFrame entries added to it. CompareTo sorts by maximum
	/// ascending and breaks ties by minimum descending: with [2,10] and [5,10], [5,10] sorts first.
	/// Null compares lower than any Fragment.
	/// </summary>
	private sealed class Fragment : IComparable<Fragment>
	{
		private List<CallFrame> entries = new List<CallFrame>();

		private int minimum;

		private int maximum;

		public Fragment(int minimum, int maximum)
		{
			this.minimum = minimum;
			this.maximum = maximum;
		}

		public int CompareTo(Fragment other)
		{
			if (other == null)
			{
				return 1;
			}
			int result = maximum.CompareTo(other.GetMaximum());
			if (result != 0)
			{
				return result;
			}
			return other.GetMinimum().CompareTo(minimum);
		}

		/// <summary>
		/// Entries are appended in call order, with no check for duplicates.
		/// </summary>
		public void AddEntry(byte flags, int offset, int length)
		{
			entries.Add(new CallFrame(flags, offset, length));
		}

		/// <summary>
		/// Returns the live list, so changes made by the caller alter this fragment.
		/// </summary>
		public List<CallFrame> GetEntries()
		{
			return entries;
		}

		public int GetMaximum()
		{
			return maximum;
		}

		public int GetMinimum()
		{
			return minimum;
		}
	}

	private sealed partial class CursorFieldAccessor : MemoryAccessorBase
	{
		private object target;

		private FieldInfo field;

		/// <summary>
		/// The field must hold a Cursor on target. It is read on every access, so replacing the
		/// Cursor in the field is seen at once.
		/// </summary>
		public CursorFieldAccessor(FieldInfo field, object target)
		{
			this.field = field;
			this.target = target;
		}

		/// <summary>
		/// Returns the boxed position. A null field value throws NullReferenceException, and a
		/// non-Cursor value throws InvalidCastException.
		/// </summary>
		public override object GetRawValue()
		{
			return ((Cursor)field.GetValue(target)).Limit();
		}

		public override StackValue Copy()
		{
			return new CursorFieldAccessor(field, target);
		}

		/// <summary>
		/// Moves the Cursor already in the field rather than replacing it. Only a boxed int
		/// unboxes; a boxed long throws InvalidCastException.
		/// </summary>
		public override void SetRawValue(object value)
		{
			((Cursor)field.GetValue(target)).Seek((int)value);
		}
	}

	/// <summary>
	/// Holds one position: Limit reads it and Seek sets it.
	/// </summary>
	private class Cursor
	{
		/// <summary>
		/// Starts at 0 until Seek is called.
		/// </summary>
		private int position;

		public int Limit()
		{
			return position;
		}

		public void Seek(int value)
		{
			position = value;
		}
	}

	private sealed partial class EntryCursor : Cursor
	{
		/// <summary>
		/// Only its size is exposed, through GetStackCount.
		/// </summary>
		private Stack<int> indexStack = new Stack<int>();

		private List<Fragment> entries = new List<Fragment>();

		public int GetStackCount()
		{
			return indexStack.Count;
		}
	}
}
