/*
 * Unit tests for ArgumentBuffer pinning, Fragment ordering and entries, and the accessor that
 * reads and seeks an EntryCursor stored in a field. The pinning tests use weak references and
 * forced collections to see whether the buffer still keeps its arrays alive.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Xunit;

public partial class ValueAccessors
{
	public class ArgumentBufferTests
	{
		/// <summary>
		/// NoInlining keeps the array's only strong reference in this frame, so after return only
		/// the buffer can keep it alive.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static WeakReference PinNew(ArgumentBuffer buffer)
		{
			byte[] data = new byte[] { 1, 2, 3 };
			IntPtr address = buffer.Pin(data);
			// Offset 1 holds 2, the array's second element, so Pin returns the start of the
			// array's data.
			Assert.Equal(2, Marshal.ReadByte(address, 1));
			return new WeakReference(data);
		}

		private static bool SurvivesCollection(WeakReference reference)
		{
			// Collect, run finalizers and collect again, so anything only awaiting finalization is
			// gone before IsAlive is read.
			GC.Collect();
			GC.WaitForPendingFinalizers();
			GC.Collect();
			return reference.IsAlive;
		}

		[Fact]
		public void PinsUntilDisposed()
		{
			ArgumentBuffer buffer = new ArgumentBuffer();
			WeakReference first = PinNew(buffer);
			WeakReference second = PinNew(buffer);
			// The pinned array survives until Dispose releases both arrays; the second Dispose
			// must not throw.
			Assert.True(SurvivesCollection(first));
			buffer.Dispose();
			Assert.False(SurvivesCollection(first));
			Assert.False(SurvivesCollection(second));
			buffer.Dispose();
		}

		[Fact]
		public void RecordsNothingForAnObjectThatCannotBePinned()
		{
			ArgumentBuffer buffer = new ArgumentBuffer();
			// An object[] cannot be pinned, so Pin throws ArgumentException and Dispose still
			// succeeds afterwards.
			Assert.Throws<ArgumentException>(() => buffer.Pin(new object[1]));
			buffer.Dispose();
		}
	}

	public class FragmentTests
	{
		[Fact]
		public void SortsByMaximumThenByMinimumDescendingWithNullFirst()
		{
			// Sort orders by maximum ascending and, at an equal maximum, by minimum descending, so
			// (5,10) precedes (2,10); null sorts first and a fragment compares above it.
			Fragment narrow = new Fragment(5, 10);
			Fragment wide = new Fragment(2, 10);
			Fragment early = new Fragment(0, 4);
			Fragment late = new Fragment(8, 12);
			List<Fragment> regions = new List<Fragment> { late, wide, null, narrow, early };
			regions.Sort();
			Assert.Equal(new[] { null, early, narrow, wide, late }, regions);
			Assert.Equal(1, early.CompareTo(null));
			Assert.Equal(0, narrow.CompareTo(new Fragment(5, 10)));
		}

		[Fact]
		public void AddsEntriesAsCallFrames()
		{
			Fragment region = new Fragment(0, 20);
			region.AddEntry(2, 10, 5);
			// AddEntry's three arguments come back as one CallFrame's flags, offset and length.
			CallFrame frame = Assert.Single(region.GetEntries());
			Assert.Equal(2, frame.GetFlags());
			Assert.Equal(10, frame.GetOffset());
			Assert.Equal(5, frame.GetLength());
		}
	}

	public class CursorFieldTests
	{
		private class Reader
		{
			private EntryCursor cursor = new EntryCursor();
		}

		[Fact]
		public void ReadsAndSeeksTheCursorInTheField()
		{
			Reader reader = new Reader();
			FieldInfo field = typeof(Reader).GetField("cursor", BindingFlags.NonPublic | BindingFlags.Instance);
			StackValue accessor = new CursorFieldAccessor(field, reader);
			// Setting 7 reaches the cursor stored in the field, giving limit 7 with an empty
			// stack; once the field holds another cursor seeked to 3, GetRawValue reads 3, so the
			// field is read on each access rather than cached, and a long is refused with
			// InvalidCastException.
			accessor.SetRawValue(7);
			EntryCursor first = (EntryCursor)field.GetValue(reader);
			Assert.Equal(7, first.Limit());
			Assert.Equal(0, first.GetStackCount());
			Assert.Equal(7, accessor.Copy().GetRawValue());

			EntryCursor second = new EntryCursor();
			second.Seek(3);
			field.SetValue(reader, second);
			Assert.Equal(3, accessor.GetRawValue());
			Assert.Throws<InvalidCastException>(() => accessor.SetRawValue(4L));
		}
	}
}
