/*
 * Tests that Execute takes a value and an Int32 count pushed in that order, shifts the value left
 * by the masked count, and leaves one result of the value's own width.
 */
using System;
using Xunit;

public partial class ValueAccessors
{
	public class ExecuteTests
	{
		/// <summary>
		/// The count is appended last so it sits on top; popping the result afterwards must leave
		/// the stack empty.
		/// </summary>
		private static StackValue ShiftLeft(StackValue value, int count)
		{
			ValueAccessors interpreter = new ValueAccessors();
			interpreter.stack.Append(value);
			interpreter.stack.Append(new Int32Value(count));
			interpreter.Execute();
			StackValue result = interpreter.stack.PopLast();
			Assert.Empty(interpreter.stack);
			return result;
		}

		[Fact]
		public void ShiftsAnInt32ByACountMaskedTo31()
		{
			// 33 masked to 31 is 1, so 0x40000001 doubles to 0x80000002; for Int64, 65 masked to
			// 63 is also 1.
			StackValue result = ShiftLeft(new Int32Value(0x40000001), 33);
			Assert.IsType<Int32Value>(result);
			Assert.Equal(unchecked((int)0x80000002), result.GetRawValue());
		}

		[Fact]
		public void ShiftsAnInt64ByACountMaskedTo63()
		{
			StackValue result = ShiftLeft(new Int64Value(0x100000001L), 65);
			Assert.IsType<Int64Value>(result);
			Assert.Equal(0x200000002L, result.GetRawValue());
		}

		[Fact]
		public void RejectsAnyOtherValue()
		{
			ValueAccessors interpreter = new ValueAccessors();
			// A string value cannot be shifted, so Execute throws InvalidOperationException.
			interpreter.stack.Append(new ObjectValue("text"));
			interpreter.stack.Append(new Int32Value(1));
			Assert.Throws<InvalidOperationException>(() => interpreter.Execute());
		}
	}
}
