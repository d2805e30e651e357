using System;
using System.Reflection;

public partial class ValueAccessors
{
	/// <summary>
	/// Takes a type's full name and a method name, and for each method of that name decodes its
	/// signature blob through MethodSignature.Parse and prints its calling convention, return type
	/// and parameter types.
	/// </summary>
	private static int Main(string[] args)
	{
		if (args.Length != 2)
		{
			Console.WriteLine("usage: Example <type's full name> <method name>");
			return 2;
		}
		Type type = Type.GetType(args[0]);
		if (type == null)
		{
			Console.WriteLine("No type named " + args[0] + ".");
			return 1;
		}
		bool found = false;
		foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly))
		{
			if (method.Name != args[1])
			{
				continue;
			}
			found = true;
			MethodSignature signature = new MethodSignature();
			signature.Parse(method.Module.ResolveSignature(method.MetadataToken), method.Module);
			Console.WriteLine(signature.Convention + " " + signature.ReturnType + " (" + string.Join(", ", (object[])signature.GetParameterTypes()) + ")");
		}
		if (!found)
		{
			Console.WriteLine("No method named " + args[1] + " on " + type.FullName + ".");
			return 1;
		}
		return 0;
	}
}
