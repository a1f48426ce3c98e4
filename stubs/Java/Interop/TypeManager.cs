// Stand-in for Java.Interop.TypeManager: the Java package -> managed type lookups a binding registers.
// The stand-in VM asks these first when it picks the peer type of a Java object (JNIEnv.GetObject).
using System;
using System.Collections.Generic;

namespace Java.Interop
{
    public static class TypeManager
    {
        static readonly Dictionary<string, Converter<string, Type>> packages = new Dictionary<string, Converter<string, Type>>();

        public static void RegisterPackages(string[] packages, Converter<string, Type>[] lookups)
        {
            lock (TypeManager.packages)
                for (int i = 0; i < packages.Length; i++)
                    TypeManager.packages[packages[i]] = lookups[i];
        }

        /// <summary>mappings holds "java/type:Managed.Type, Assembly" entries.</summary>
        public static string LookupTypeMapping(string[] mappings, string javaType)
        {
            foreach (var mapping in mappings)
                if (mapping.StartsWith(javaType + ":", StringComparison.Ordinal))
                    return mapping.Substring(javaType.Length + 1);
            return null;
        }

        internal static Type Lookup(string javaType)
        {
            var slash = javaType.LastIndexOf('/');
            Converter<string, Type> lookup;
            lock (packages)
                if (slash < 0 || !packages.TryGetValue(javaType.Substring(0, slash), out lookup))
                    return null;
            return lookup(javaType);
        }
    }
}
