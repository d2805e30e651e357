/*
 * Unit tests for MethodSignature.Parse and SignatureReader, which decode metadata signature blobs
 * in the ECMA-335 layout. Sample members supply real blobs through Module.ResolveSignature,
 * covering static, instance and generic methods, a field with a custom modifier and a
 * local-variable signature, while hand-built byte arrays cover property, generic-instance and
 * calling-convention kinds and rejected input. Parse resolves type tokens against the module it is
 * given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Xunit;

public partial class ValueAccessors
{
	public unsafe class SignatureTests
	{
		/// <summary>
		/// volatile puts a required modifier into the field signature, which Parse must step over
		/// to reach List&lt;string&gt;.
		/// </summary>
		private static volatile List<string> sampleField;

		private static int StaticSample(ref int count, byte* buffer, string[] names, List<int> values)
		{
			return 0;
		}

		private long InstanceSample(out long total, int*[] pointers, double[,] grid, Dictionary<string, SignatureTests> map)
		{
			total = 0;
			return total;
		}

		/// <summary>
		/// A method type parameter, a primitive and a function pointer, which Parse returns as
		/// IntPtr.
		/// </summary>
		private static void GenericSample<T>(T item, int count, delegate*<int, void> callback)
		{
		}

		/// <summary>
		/// fixed makes a pinned local, so the local signature carries a pinned marker Parse has to
		/// pass over.
		/// </summary>
		private static int LocalsSample(byte[] bytes)
		{
			int[] items = new int[2];
			fixed (byte* first = bytes)
			{
				items[0] = *first;
			}
			return items[0];
		}

		/// <summary>
		/// Its method's parameter refers to the enclosing class's type parameter, which Parse
		/// cannot resolve.
		/// </summary>
		private class Box<T>
		{
			public void Put(T item)
			{
			}
		}

		private static MethodInfo Sample(string name)
		{
			return typeof(SignatureTests).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance);
		}

		private static MethodSignature Parse(MemberInfo member)
		{
			MethodSignature signature = new MethodSignature();
			signature.Parse(member.Module.ResolveSignature(member.MetadataToken), member.Module);
			return signature;
		}

		private static MethodSignature Parse(params byte[] data)
		{
			MethodSignature signature = new MethodSignature();
			signature.Parse(data, typeof(SignatureTests).Module);
			return signature;
		}

		[Fact]
		public void ParsesAStaticMethod()
		{
			MethodSignature signature = Parse(Sample(nameof(StaticSample)));
			Assert.True(signature.IsSimple);
			// A static method maps to CallingConvention.Winapi, and its ref, pointer, array and
			// generic-instance parameters come back as those exact types.
			Assert.Equal(CallingConvention.Winapi, signature.Convention);
			Assert.Equal(typeof(int), signature.ReturnType);
			Assert.Equal(new[] { typeof(int).MakeByRefType(), typeof(byte*), typeof(string[]), typeof(List<int>) }, signature.GetParameterTypes());
		}

		[Fact]
		public void ParsesAnInstanceMethod()
		{
			// The instance pointer is not listed, so exactly the four declared parameters return,
			// out long as a by-ref long.
			MethodSignature signature = Parse(Sample(nameof(InstanceSample)));
			Assert.True(signature.IsSimple);
			Assert.Equal(typeof(long), signature.ReturnType);
			Assert.Equal(new[] { typeof(long).MakeByRefType(), typeof(int*[]), typeof(double[,]), typeof(Dictionary<string, SignatureTests>) }, signature.GetParameterTypes());
		}

		[Fact]
		public void ParsesAGenericMethodsParametersAfterItsGenericCount()
		{
			// The blob's generic parameter count is read before the parameter count, and T returns
			// as method type parameter 0.
			Type[] types = Parse(Sample(nameof(GenericSample))).GetParameterTypes();
			Assert.Equal(3, types.Length);
			Assert.True(types[0].IsGenericMethodParameter);
			Assert.Equal(0, types[0].GenericParameterPosition);
			Assert.Equal(typeof(int), types[1]);
			Assert.Equal(typeof(IntPtr), types[2]);
		}

		[Fact]
		public void ParsesAFieldPastItsCustomModifier()
		{
			// A field signature is not simple, gives its type as ReturnType and has no parameter
			// list, so GetParameterTypes returns null.
			MethodSignature signature = Parse(typeof(SignatureTests).GetField(nameof(sampleField), BindingFlags.NonPublic | BindingFlags.Static));
			Assert.False(signature.IsSimple);
			Assert.Equal(typeof(List<string>), signature.ReturnType);
			Assert.Null(signature.GetParameterTypes());
		}

		[Fact]
		public void ParsesALocalSignaturePastPinned()
		{
			MethodBody body = Sample(nameof(LocalsSample)).GetMethodBody();
			MethodSignature signature = new MethodSignature();
			signature.Parse(typeof(SignatureTests).Module.ResolveSignature(body.LocalSignatureMetadataToken), typeof(SignatureTests).Module);
			// A local signature has no return type; its list matches the reflected locals in
			// order, the pinned one included.
			Assert.Null(signature.ReturnType);
			Assert.Equal(body.LocalVariables.Select(local => local.LocalType), signature.GetParameterTypes());
			Assert.Contains(body.LocalVariables, local => local.IsPinned);
		}

		[Fact]
		public void ParsesTheOtherKinds()
		{
			// A property: HASTHIS | Property, no parameters, an int.
			MethodSignature property = Parse(0x28, 0x00, 0x08);
			Assert.False(property.IsSimple);
			Assert.Equal(typeof(int), property.ReturnType);
			// A generic instance: two type arguments and no return type.
			MethodSignature instance = Parse(0x0A, 0x02, 0x08, 0x0E);
			Assert.Null(instance.ReturnType);
			Assert.Equal(new[] { typeof(int), typeof(string) }, instance.GetParameterTypes());
			// Kinds 1 to 4 map to Cdecl, StdCall, ThisCall and FastCall, and 0x09 parses as
			// simple.
			Assert.Equal(CallingConvention.Cdecl, Parse(0x01, 0x00, 0x01).Convention);
			Assert.Equal(CallingConvention.StdCall, Parse(0x02, 0x00, 0x01).Convention);
			Assert.Equal(CallingConvention.ThisCall, Parse(0x03, 0x00, 0x01).Convention);
			Assert.Equal(CallingConvention.FastCall, Parse(0x04, 0x00, 0x01).Convention);
			Assert.True(Parse(0x09, 0x00, 0x01).IsSimple);
		}

		[Fact]
		public void RejectsAKindItDoesNotTake()
		{
			// A kind Parse does not take raises COMException.
			Assert.Throws<COMException>(() => Parse(0x0C, 0x00, 0x01));
		}

		[Fact]
		public void RejectsATypeThatNamesNoneOrNeedsItsDeclaringType()
		{
			// A type byte that names no type raises COMException; a parameter needing its
			// declaring type's arguments raises NotSupportedException.
			Assert.Throws<COMException>(() => Parse(0x00, 0x00, 0x17));
			Assert.Throws<NotSupportedException>(() => Parse(typeof(Box<>).GetMethod(nameof(Box<int>.Put))));
		}

		[Fact]
		public void ReadsCompressedIntegersOfEachLengthAndNotPastTheEnd()
		{
			// One byte holds up to 0x7F, a 10 top-bit pair marks two bytes and 110 marks four, so
			// 80 80 is 128, C0 00 40 00 is 0x4000 and BF FF is 0x3FFF; a four-byte mark with two
			// bytes runs past the end and throws.
			SignatureReader reader = new SignatureReader(new byte[] { 0x03, 0x80, 0x80, 0xC0, 0x00, 0x40, 0x00, 0xBF, 0xFF });
			Assert.Equal(3U, reader.ReadCompressedUInt());
			Assert.Equal(128U, reader.ReadCompressedUInt());
			Assert.Equal(0x4000U, reader.ReadCompressedUInt());
			Assert.Equal(0x3FFFU, reader.ReadCompressedUInt());
			Assert.Throws<IndexOutOfRangeException>(() => new SignatureReader(new byte[] { 0xC0, 0x00 }).ReadCompressedUInt());
		}
	}
}
