/*
 * Reads ECMA-335 metadata signatures into reflection types and models the values of an
 * interpreter's evaluation stack. Execute pops a shift count and a value, chooses the integer
 * width from the value's type code, and pushes the shifted result. SignatureReader walks a
 * signature blob with one moving offset, and MethodSignature.Parse drives it to fill the return
 * and parameter types, so those getters mean nothing before Parse. StackValue gives conversions
 * through System.Convert and throwing defaults, and Int32Value overrides them with bit-level casts
 * and supplies the 32-bit arithmetic. ArgumentBuffer pins objects and frees every handle when
 * disposed.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;

public partial class ValueAccessors
{
	/// <summary>
	/// The stack shared by the instruction handlers; an operand pushed last is popped first.
	/// </summary>
	private EvaluationStack stack = new EvaluationStack();

	private void Execute()
	{
		// The count was pushed after the value, so it comes off first; swapping these two pops
		// would shift the count by the value.
		StackValue shift = this.stack.PopLast();
		StackValue value = this.stack.PopLast();
		// The value alone picks the width. An AccessorBase that does not override GetTypeCode
		// reports Empty and falls through to the throw.
		TypeCode typeCode = value.GetTypeCode();
		if (typeCode == TypeCode.Int32)
		{
			this.stack.Append(Int32Value.ShiftLeft(value, shift));
			return;
		}
		if (typeCode == TypeCode.Int64)
		{
			this.stack.Append(Int64Value.ShiftLeft(value, shift));
			return;
		}
		// Reached for any width other than Int32 or Int64. By then both operands are already
		// popped, so the stack is two values shorter.
		throw new InvalidOperationException();
	}

	/// <summary>
	/// The evaluation stack: the value appended last is popped first.
	/// </summary>
	private sealed class EvaluationStack : Stack<StackValue>
	{
		/// <summary>
		/// Stack&lt;T&gt;.Pop throws InvalidOperationException when the stack is empty, so an
		/// operand missing from the stack surfaces here.
		/// </summary>
		public StackValue PopLast()
		{
			return this.Pop();
		}

		public void Append(StackValue value)
		{
			this.Push(value);
		}
	}

	/// <summary>
	/// Pointer.Box and Pointer.Unbox let an unmanaged pointer travel as an object, such as a
	/// StackValue raw value or a reflection argument.
	/// </summary>
	private static class PointerBoxing
	{
		public static unsafe void* UnboxPointer(object value)
		{
			return Pointer.Unbox(value);
		}

		public static unsafe object BoxPointer(void* value)
		{
			// Boxed as void*, so unboxing gives back the same address whatever the pointer
			// originally pointed to.
			return Pointer.Box(value, typeof(void*));
		}
	}

	/// <summary>
	/// Each Read call consumes bytes from the current offset, so calls must follow the blob's
	/// grammar in order. Reading past the end of data throws IndexOutOfRangeException.
	/// </summary>
	private sealed class SignatureReader
	{
		public SignatureReader(byte[] data)
		{
			this.data = data;
		}

		/// <summary>
		/// Reads one type of ECMA-335 II.23.2.12 and gives the type it names. Custom modifiers,
		/// Pinned and Sentinel are read past. End and the reserved codes name no type and throw.
		/// </summary>
		public Type ReadType(Module module)
		{
			// Any byte is accepted by the cast. A value no case names, such as End, Reserved23 or
			// 0x50, reaches the default branch.
			ElementType elementType = (ElementType)this.ReadByte();
			switch (elementType)
			{
			case ElementType.Void:
				return typeof(void);
			case ElementType.Boolean:
				return typeof(bool);
			case ElementType.Char:
				return typeof(char);
			case ElementType.SignedByte:
				return typeof(sbyte);
			case ElementType.UnsignedByte:
				return typeof(byte);
			case ElementType.Int16:
				return typeof(short);
			case ElementType.UInt16:
				return typeof(ushort);
			case ElementType.Int32:
				return typeof(int);
			case ElementType.UInt32:
				return typeof(uint);
			case ElementType.Int64:
				return typeof(long);
			case ElementType.UInt64:
				return typeof(ulong);
			case ElementType.Float32:
				return typeof(float);
			case ElementType.Float64:
				return typeof(double);
			case ElementType.String:
				return typeof(string);
			case ElementType.Object:
				return typeof(object);
			case ElementType.TypedByRef:
				return typeof(TypedReference);
			case ElementType.NativeInt:
				return typeof(IntPtr);
			case ElementType.NativeUInt:
				return typeof(UIntPtr);
			case ElementType.Pointer:
				// Pointer, ByRef and SzArray are prefixes. The element type follows at once and is
				// read by recursion before the wrapper is applied.
				return this.ReadType(module).MakePointerType();
			case ElementType.ByRef:
				return this.ReadType(module).MakeByRefType();
			case ElementType.SzArray:
				return this.ReadType(module).MakeArrayType();
			case ElementType.Array:
			{
				Type element = this.ReadType(module);
				// For example, int[,] gives element int and rank 2.
				int rank = (int)this.ReadCompressedUInt();
				// The shape's sizes and then its lower bounds are each a count and that many
				// compressed integers. The array type keeps only the rank, so both are read past;
				// a signed lower bound takes as many bytes as the unsigned form.
				for (int list = 0; list < 2; list++)
				{
					// The count comes first, then that many values; a count of 0 reads nothing.
					for (uint count = this.ReadCompressedUInt(); count > 0; count--)
					{
						this.ReadCompressedUInt();
					}
				}
				return element.MakeArrayType(rank);
			}
			case ElementType.Class:
			case ElementType.ValueType:
			{
				// A TypeDefOrRefOrSpec coded index (II.23.2.8): the low two bits pick the TypeDef,
				// TypeRef or TypeSpec table and the rest is the row.
				uint index = this.ReadCompressedUInt();
				int table = new int[] { 0x02, 0x01, 0x1B }[index & 3];
				// Index 0x0D has low bits 1, which picks table 0x01. The row is 0x0D >> 2 = 3, so
				// the token is 0x01000003.
				return module.ResolveType((table << 24) | (int)(index >> 2));
			}
			case ElementType.GenericInst:
			{
				// The definition is itself an encoded type, usually Class or ValueType followed by
				// a coded index, so the recursion reads it.
				Type definition = this.ReadType(module);
				// The argument count follows the definition, and then come that many types, each
				// read recursively in order.
				Type[] arguments = new Type[(int)this.ReadCompressedUInt()];
				for (int i = 0; i < arguments.Length; i++)
				{
					arguments[i] = this.ReadType(module);
				}
				return definition.MakeGenericType(arguments);
			}
			case ElementType.MethodVar:
				// The placeholder holds only the position, so a method's second type parameter
				// gives position 1 with no owning method.
				return Type.MakeGenericMethodParameter((int)this.ReadCompressedUInt());
			case ElementType.TypeVar:
				// A type's generic parameter has no Type apart from that type, which the signature
				// does not name.
				throw new NotSupportedException();
			case ElementType.FunctionPointer:
			{
				// The method signature that follows is read past. Reflection cannot build a
				// function pointer type, and the program holds function pointers as IntPtr
				// (MethodAccessor.AsIntPtr), so IntPtr stands for it.
				if ((this.ReadByte() & 0x10) != 0)
				{
					// A set 0x10 flag marks a generic method signature, whose generic parameter
					// count comes next and is dropped.
					this.ReadCompressedUInt();
				}
				uint count = this.ReadCompressedUInt();
				// The count covers parameters only. The return type is read as well, hence <=;
				// with count 2 three types are read.
				for (uint i = 0; i <= count; i++)
				{
					this.ReadType(module);
				}
				return typeof(IntPtr);
			}
			case ElementType.CustomModReq:
			case ElementType.CustomModOpt:
				// The value is a coded index naming the modifier type. It is dropped, and the
				// modified type that follows is returned.
				this.ReadCompressedUInt();
				return this.ReadType(module);
			case ElementType.Pinned:
			// Both are one-byte prefixes with no operand of their own.
			case ElementType.Sentinel:
				return this.ReadType(module);
			default:
				throw new COMException(null, unchecked((int)0x80131239));
			}
		}

		public byte ReadByte()
		{
			return this.data[this.offset++];
		}

		/// <summary>
		/// The top bits of the first byte give the length. 0x03 reads as 3, 0x80 0x80 as 128, and
		/// 0xC0 0x00 0x40 0x00 as 0x4000.
		/// </summary>
		public uint ReadCompressedUInt()
		{
			byte first = this.data[this.offset];
			uint result;
			if ((first & 0x80) == 0)
			{
				result = (uint)(this.data[this.offset] & 0x7F);
				this.offset++;
			}
			else if ((first & 0x40) == 0)
			{
				// Two-byte form: the low six bits of the first byte give the high part, so at most
				// 0x3FFF.
				result = (uint)(((this.data[this.offset] & 0x3F) << 8) + this.data[this.offset + 1]);
				this.offset += 2;
			}
			else
			{
				// Four-byte form: the low five bits of the first byte start a 29-bit value.
				result = (uint)(((this.data[this.offset] & 0x1F) << 24) + (this.data[this.offset + 1] << 16) + (this.data[this.offset + 2] << 8) + this.data[this.offset + 3]);
				this.offset += 4;
			}
			return result;
		}

		/// <summary>
		/// The index of the next unread byte. It only grows, and each instance reads its blob once.
		/// </summary>
		private int offset;

		private byte[] data;

		/// <summary>
		/// Values are listed out of numeric order, but each case matches by value, so the order has
		/// no effect.
		/// </summary>
		internal enum ElementType
		{
			Int64 = 10,
			NativeUInt = 25,
			Void = 1,
			UnsignedByte = 5,
			FunctionPointer = 27,
			Reserved23 = 23,
			NativeInt = 24,
			Array = 20,
			Sentinel = 65,
			SzArray = 29,
			TypedByRef = 22,
			String = 14,
			UInt64 = 11,
			End = 0,
			Int16 = 6,
			Reserved26 = 26,
			ByRef = 16,
			TypeVar = 19,
			Object = 28,
			SignedByte = 4,
			UInt32 = 9,
			Int32 = 8,
			Boolean = 2,
			MethodVar = 30,
			Char = 3,
			Class = 18,
			Float32 = 12,
			CustomModReq = 31,
			ValueType = 17,
			GenericInst = 21,
			Pointer = 15,
			CustomModOpt = 32,
			Float64 = 13,
			UInt16 = 7,
			Pinned = 69
		}
	}

	private sealed class MethodSignature
	{
		/// <summary>
		/// The first byte holds the kind in its low nibble and flags in its high nibble; 0x30, for
		/// example, is a generic Default signature.
		/// </summary>
		public void Parse(byte[] data, Module module)
		{
			SignatureReader reader = new SignatureReader(data);
			this.signatureKind = (SignatureKind)reader.ReadByte();
			// Only generic signatures carry a generic parameter count before the parameter count.
			if (((uint)this.signatureKind & 0x10U) != 0U)
			{
				this.genericParameterCount = reader.ReadCompressedUInt();
			}
			switch ((SignatureKind)((uint)this.signatureKind & 0x0FU))
			{
			case SignatureKind.Default:
			case SignatureKind.C:
			case SignatureKind.StdCall:
			case SignatureKind.ThisCall:
			case SignatureKind.FastCall:
			case SignatureKind.VarArg:
			case SignatureKind.Property:
			case SignatureKind.Unmanaged:
			case SignatureKind.NativeVarArg:
			{
				// For methods and properties the parameter count comes before the return type,
				// while the array is filled after it.
				uint count = reader.ReadCompressedUInt();
				this.returnType = reader.ReadType(module);
				this.parameterTypes = new Type[(int)count];
				for (int i = 0; i < count; i++)
				{
					this.parameterTypes[i] = reader.ReadType(module);
				}
				return;
			}
			// A field signature holds one type and no count, so parameterTypes stays null and
			// ReturnType holds the field's type.
			case SignatureKind.Field:
				this.returnType = reader.ReadType(module);
				return;
			// These hold only a count and types, so returnType stays null and GetParameterTypes
			// returns the locals or the type arguments.
			case SignatureKind.LocalSig:
			case SignatureKind.GenericInst:
			{
				uint count = reader.ReadCompressedUInt();
				this.parameterTypes = new Type[(int)count];
				for (int i = 0; i < count; i++)
				{
					this.parameterTypes[i] = reader.ReadType(module);
				}
				return;
			}
			default:
				// Low nibbles 12 to 15 name no kind and end parsing here.
				throw new COMException(null, unchecked((int)0x80131239));
			}
		}

		public Type ReturnType
		{
			get
			{
				return this.returnType;
			}
		}

		/// <summary>
		/// True for method kinds. Property shares the method layout in Parse but is left out, and
		/// Field, LocalSig and GenericInst return false too.
		/// </summary>
		public bool IsSimple
		{
			get
			{
				switch ((SignatureKind)((uint)this.signatureKind & 0x0FU))
				{
				case SignatureKind.Default:
				case SignatureKind.C:
				case SignatureKind.StdCall:
				case SignatureKind.ThisCall:
				case SignatureKind.FastCall:
				case SignatureKind.VarArg:
				case SignatureKind.Unmanaged:
				case SignatureKind.NativeVarArg:
					return true;
				default:
					return false;
				}
			}
		}

		public CallingConvention Convention
		{
			get
			{
				switch ((SignatureKind)((uint)this.signatureKind & 0x0FU))
				{
				case SignatureKind.C:
					return CallingConvention.Cdecl;
				case SignatureKind.StdCall:
					return CallingConvention.StdCall;
				case SignatureKind.ThisCall:
					return CallingConvention.ThisCall;
				case SignatureKind.FastCall:
					return CallingConvention.FastCall;
				// Default, VarArg, Unmanaged, NativeVarArg and every non-method kind map to
				// Winapi.
				default:
					return CallingConvention.Winapi;
				}
			}
		}

		/// <summary>
		/// This returns the stored array itself, not a copy, so changes by a caller show in later
		/// calls; it is null for Field signatures or before Parse.
		/// </summary>
		public Type[] GetParameterTypes()
		{
			return this.parameterTypes;
		}

		private uint genericParameterCount;

		private Type returnType;

		private Type[] parameterTypes;

		private SignatureKind signatureKind;

		/// <summary>
		/// The signature kinds of ECMA-335 II.23.2, held in the low nibble of a signature's first
		/// byte.
		/// </summary>
		internal enum SignatureKind
		{
			Default = 0,
			C = 1,
			StdCall = 2,
			ThisCall = 3,
			FastCall = 4,
			VarArg = 5,
			Field = 6,
			LocalSig = 7,
			Property = 8,
			Unmanaged = 9,
			GenericInst = 10,
			NativeVarArg = 11
		}
	}

	/// <summary>
	/// Addresses from Pin stay fixed only until Dispose, so native code must not keep them after
	/// the buffer is disposed.
	/// </summary>
	private sealed class ArgumentBuffer : IDisposable
	{
		/// <summary>
		/// Clear follows the loop, so a second Dispose finds no handles and frees nothing twice.
		/// </summary>
		public void Dispose()
		{
			foreach (GCHandle handle in this.handles)
			{
				handle.Free();
			}
			this.handles.Clear();
		}

		public IntPtr Pin(object value)
		{
			// GCHandle.Alloc with Pinned throws ArgumentException for objects that cannot be
			// pinned, and then no handle is added.
			GCHandle handle = GCHandle.Alloc(value, GCHandleType.Pinned);
			this.handles.Add(handle);
			return handle.AddrOfPinnedObject();
		}

		private List<GCHandle> handles = new List<GCHandle>();
	}

	/// <summary>
	/// Base for evaluation stack entries. The As methods convert the raw value through
	/// System.Convert, and members a subclass does not override throw InvalidOperationException.
	/// </summary>
	private abstract class StackValue
	{
		public abstract object GetRawValue();

		public abstract void SetRawValue(object value);

		public abstract StackValue Copy();

		/// <summary>
		/// A null raw value gives a null string, not an empty one.
		/// </summary>
		public override string ToString()
		{
			object value = this.GetRawValue();
			if (value == null)
			{
				return null;
			}
			return Convert.ToString(value);
		}

		public virtual double AsDouble()
		{
			return Convert.ToDouble(this.GetRawValue());
		}

		public virtual AccessorBase AsPrimitive()
		{
			throw new InvalidOperationException();
		}

		public virtual sbyte AsSByte()
		{
			return Convert.ToSByte(this.GetRawValue());
		}

		public virtual bool IsNull()
		{
			return false;
		}

		public virtual StackValue Resolve()
		{
			return this;
		}

		/// <summary>
		/// Convert.ToInt64 returns 0 for a null raw value, and the other Convert-based readers
		/// likewise give their zero value for null.
		/// </summary>
		public virtual long AsInt64()
		{
			return Convert.ToInt64(this.GetRawValue());
		}

		public virtual TypeCode GetTypeCode()
		{
			throw new InvalidOperationException();
		}

		public virtual object ConvertTo(Type type, bool isUnsigned)
		{
			throw new InvalidOperationException();
		}

		public virtual bool AsBoolean()
		{
			return Convert.ToBoolean(this.GetRawValue());
		}

		public virtual unsafe void* AsPointer()
		{
			throw new InvalidOperationException();
		}

		public virtual uint AsUInt32()
		{
			return Convert.ToUInt32(this.GetRawValue());
		}

		/// <summary>
		/// Only an exact boxed IntPtr passes. An int of the same value, or null, throws.
		/// </summary>
		public virtual IntPtr AsIntPtr()
		{
			object value = this.GetRawValue();
			Type type = (value == null) ? null : value.GetType();
			if (type == typeof(IntPtr))
			{
				return (IntPtr)value;
			}
			throw new InvalidOperationException();
		}

		/// <summary>
		/// Only an exact boxed UIntPtr is accepted, and null throws.
		/// </summary>
		public virtual UIntPtr AsUIntPtr()
		{
			object value = this.GetRawValue();
			Type type = (value == null) ? null : value.GetType();
			if (type == typeof(UIntPtr))
			{
				return (UIntPtr)value;
			}
			throw new InvalidOperationException();
		}

		public virtual char AsChar()
		{
			return Convert.ToChar(this.GetRawValue());
		}

		public virtual Type GetValueType()
		{
			throw new InvalidOperationException();
		}

		/// <summary>
		/// The new value is written to whatever object GetRawValue returns; for a static field, a
		/// null target is accepted by FieldInfo.SetValue.
		/// </summary>
		public virtual void SetFieldValue(FieldInfo field, object value)
		{
			object target = this.GetRawValue();
			field.SetValue(target, value);
		}

		public virtual int AsInt32()
		{
			return Convert.ToInt32(this.GetRawValue());
		}

		public virtual short AsInt16()
		{
			return Convert.ToInt16(this.GetRawValue());
		}

		public virtual float AsSingle()
		{
			return Convert.ToSingle(this.GetRawValue());
		}

		public virtual byte AsByte()
		{
			return Convert.ToByte(this.GetRawValue());
		}

		public virtual ushort AsUInt16()
		{
			return Convert.ToUInt16(this.GetRawValue());
		}

		public virtual ulong AsUInt64()
		{
			return Convert.ToUInt64(this.GetRawValue());
		}
	}

	/// <summary>
	/// Primitive values answer AsPrimitive with themselves, and report TypeCode.Empty unless a
	/// subclass names its width.
	/// </summary>
	private abstract class AccessorBase : StackValue
	{
		public override TypeCode GetTypeCode()
		{
			return TypeCode.Empty;
		}

		protected AccessorBase()
		{
		}

		public override AccessorBase AsPrimitive()
		{
			return this;
		}
	}

	private sealed partial class Int32Value : AccessorBase
	{
		/// <summary>
		/// The only state, replaced in place by SetRawValue; Copy gives a separate instance.
		/// </summary>
		private int value;

		public Int32Value(int value)
		{
			this.value = value;
		}

		public override object GetRawValue()
		{
			return this.value;
		}

		/// <summary>
		/// Convert.ToInt32 rounds fractions to even (2.5 gives 2) and throws for values it cannot
		/// convert.
		/// </summary>
		public override void SetRawValue(object value)
		{
			this.value = Convert.ToInt32(value);
		}

		/// <summary>
		/// Like ShiftRight, the count is masked to 0..31, so a shift of 33 acts as 1.
		/// </summary>
		public static StackValue ShiftLeft(StackValue value, StackValue shift)
		{
			int lhs = value.AsInt32();
			int rhs = shift.AsInt32();
			return new Int32Value(lhs << (rhs & 31));
		}

		public static StackValue And(StackValue left, StackValue right)
		{
			int lhs = left.AsInt32();
			int rhs = right.AsInt32();
			return new Int32Value(lhs & rhs);
		}

		/// <summary>
		/// Both operands are read as 32-bit values whatever their own type, so an Int64 operand is
		/// converted first.
		/// </summary>
		public static StackValue Multiply(StackValue left, StackValue right, bool checkOverflow, bool isUnsigned)
		{
			if (isUnsigned)
			{
				uint ulhs = left.AsUInt32();
				uint urhs = right.AsUInt32();
				// Unsigned 0xFFFFFFFF * 1 is 4294967295, which the cast below gives back as -1.
				// With checkOverflow, 65536 * 65536 throws OverflowException.
				uint product = checkOverflow ? checked(ulhs * urhs) : (ulhs * urhs);
				return new Int32Value((int)product);
			}
			int lhs = left.AsInt32();
			int rhs = right.AsInt32();
			int result = checkOverflow ? checked(lhs * rhs) : (lhs * rhs);
			return new Int32Value(result);
		}

		public override double AsDouble()
		{
			return this.value;
		}

		/// <summary>
		/// The bits are reinterpreted, so -1 gives 4294967295, whereas the base Convert.ToUInt32
		/// would throw for -1.
		/// </summary>
		public override uint AsUInt32()
		{
			return (uint)this.value;
		}

		public override StackValue Copy()
		{
			return new Int32Value(this.value);
		}

		public override Type GetValueType()
		{
			return typeof(int);
		}

		public override long AsInt64()
		{
			return this.value;
		}

		/// <summary>
		/// Only the low 16 bits are kept, so 65601 gives 'A' (65).
		/// </summary>
		public override char AsChar()
		{
			return (char)this.value;
		}

		public static StackValue Negate(StackValue operand)
		{
			return new Int32Value(-operand.AsInt32());
		}

		/// <summary>
		/// Truncates to the low 16 bits, so 65537 gives 1.
		/// </summary>
		public override short AsInt16()
		{
			return (short)this.value;
		}

		public static StackValue Remainder(StackValue left, StackValue right, bool isUnsigned)
		{
			if (isUnsigned)
			{
				uint ulhs = left.AsUInt32();
				uint urhs = right.AsUInt32();
				// A zero divisor throws DivideByZeroException in both forms. Unsigned 4294967295 %
				// 10 gives 5, where signed -1 % 10 gives -1.
				return new Int32Value((int)(ulhs % urhs));
			}
			int lhs = left.AsInt32();
			int rhs = right.AsInt32();
			return new Int32Value(lhs % rhs);
		}

		public static StackValue BitwiseNot(StackValue operand)
		{
			return new Int32Value(~operand.AsInt32());
		}

		public static StackValue Or(StackValue left, StackValue right)
		{
			int lhs = left.AsInt32();
			int rhs = right.AsInt32();
			return new Int32Value(lhs | rhs);
		}

		public override ushort AsUInt16()
		{
			return (ushort)this.value;
		}

		public override TypeCode GetTypeCode()
		{
			return TypeCode.Int32;
		}

		/// <summary>
		/// Written as Int64Value.ConvertTo is, at 32 bits. With isUnsigned the bits are read as
		/// uint first, so -1 becomes uint.MaxValue and fails any checked narrowing below with
		/// OverflowException.
		/// </summary>
		public override object ConvertTo(Type type, bool isUnsigned)
		{
			if (type == typeof(IntPtr))
			{
				// With isUnsigned, values at or above 2^31 overflow the int cast and throw before
				// an IntPtr is made.
				return new IntPtr(isUnsigned ? checked((int)(uint)this.value) : this.value);
			}
			if (type == typeof(UIntPtr))
			{
				// In signed mode a negative value throws; in unsigned mode -1 becomes UIntPtr
				// 4294967295.
				return new UIntPtr(isUnsigned ? (uint)this.value : checked((uint)this.value));
			}
			switch (Type.GetTypeCode(type))
			{
			case TypeCode.SByte:
				return isUnsigned ? checked((sbyte)(uint)this.value) : checked((sbyte)this.value);
			case TypeCode.Byte:
				return isUnsigned ? checked((byte)(uint)this.value) : checked((byte)this.value);
			case TypeCode.Int16:
				return isUnsigned ? checked((short)(uint)this.value) : checked((short)this.value);
			case TypeCode.UInt16:
				return isUnsigned ? checked((ushort)(uint)this.value) : checked((ushort)this.value);
			case TypeCode.Int32:
				// In signed mode no check is needed, since the value is already an int.
				return isUnsigned ? checked((int)(uint)this.value) : this.value;
			case TypeCode.UInt32:
				return isUnsigned ? (uint)this.value : checked((uint)this.value);
			case TypeCode.Int64:
				// Widening cannot overflow. -1 gives 4294967295 when unsigned and -1 when signed.
				return isUnsigned ? (long)(uint)this.value : (long)this.value;
			case TypeCode.UInt64:
				return isUnsigned ? (ulong)(uint)this.value : checked((ulong)this.value);
			case TypeCode.Double:
				// Unsigned reading turns -1 into about 4.3e9 rather than -1.0.
				return isUnsigned ? (double)(uint)this.value : (double)this.value;
			default:
				throw new ArgumentException();
			}
		}

		public static StackValue ShiftRight(StackValue left, StackValue right, bool isUnsigned)
		{
			if (isUnsigned)
			{
				uint ulhs = left.AsUInt32();
				int shift = right.AsInt32();
				// The logical shift fills with zeros: 0xFFFFFFF8 >> 1 gives 0x7FFFFFFC.
				return new Int32Value((int)(ulhs >> (shift & 31)));
			}
			int lhs = left.AsInt32();
			int rhs = right.AsInt32();
			// The arithmetic shift keeps the sign: -8 >> 1 gives -4.
			return new Int32Value(lhs >> (rhs & 31));
		}

		public static StackValue Xor(StackValue left, StackValue right)
		{
			int lhs = left.AsInt32();
			int rhs = right.AsInt32();
			return new Int32Value(lhs ^ rhs);
		}

		/// <summary>
		/// Zero-extends through uint, so -1 gives 4294967295, not ulong.MaxValue.
		/// </summary>
		public override ulong AsUInt64()
		{
			return (uint)this.value;
		}
	}
}
