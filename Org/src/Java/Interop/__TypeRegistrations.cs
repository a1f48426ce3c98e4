/*
 * Registers an empty set of Java packages and converters with the type manager, and maps a Java
 * type name to a .NET type through a lookup table.
 */
using System;
using Android.Runtime;

namespace Java.Interop {
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute ("Java.Interop.Tools.TypeNameMappings", "1.0.0.0")]
	class __TypeRegistrations {

		public static void RegisterPackages ()
		{
			TypeManager.RegisterPackages (
					new string[] {
					},
					new Converter<string, Type>[] {
					});
		}

		static Type Lookup (string[] mappings, string javaType)
		{
			var typeName = TypeManager.LookupTypeMapping (mappings, javaType);
			// An unmapped name returns null without calling Type.GetType.
			return typeName == null ? null : Type.GetType (typeName);
		}
	}
}
