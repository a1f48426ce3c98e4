// Stand-in for Mono.Android's Android.Runtime.JNIEnv: a small Java VM in C#. Java objects are C# objects
// kept in a handle table (a handle is a JNI reference). Java classes are C# types carrying
// [Register("java/name")] without DoNotGenerateAcw (the Java side of the stand-ins, e.g. stubs/Zenbenix),
// their methods and constructors carry [Register(name, signature, "")]. A call is dispatched by class,
// name and JNI signature. A managed Java.Lang.Object made with its public constructor (the Android
// stand-ins, classes of the app such as a callback) is its own Java object; Java calls on it go through the
// connector of the [Register] member, as in Xamarin.Android, so binding code runs unchanged.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace Android.Runtime
{
    /// <summary>
    /// Keeps Java objects as plain C# objects in a handle table keyed by a rising counter, so a
    /// reference is a key into a dictionary, not a reference into a running Java VM. Local and
    /// global references are the same kind of entry, and none is freed when a call returns. Any
    /// thread may use any of them, whereas in real JNI a local reference belongs to one thread and
    /// dies with its native frame. Method and field IDs are list positions, and calls run by
    /// reflection on the C# types found by scanning loaded assemblies for [Register].
    /// </summary>
    public static class JNIEnv
    {
        sealed class JavaClass
        {
            public string Name;
            public Type Type;
        }

        sealed class JavaMember
        {
            public JavaClass Class;
            public string Name;
            public string Signature;
            public MemberInfo Member;
        }

        const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        static readonly object gate = new object();
        static readonly Dictionary<IntPtr, object> refs = new Dictionary<IntPtr, object>();
        static readonly ConditionalWeakTable<object, IJavaObject> peers = new ConditionalWeakTable<object, IJavaObject>();
        static readonly List<JavaMember> members = new List<JavaMember>();
        static readonly Dictionary<string, Type> javaTypes = new Dictionary<string, Type>();
        static readonly Dictionary<string, Type> bindingTypes = new Dictionary<string, Type>();
        static readonly HashSet<Assembly> scanned = new HashSet<Assembly>();
        static long lastRef;

        // --- references -------------------------------------------------------------------------

        public static IntPtr NewLocalRef(object javaObject)
        {
            if (javaObject == null)
                return IntPtr.Zero;
            lock (gate) {
                var handle = (IntPtr)(++lastRef);
                refs[handle] = javaObject;
                return handle;
            }
        }

        public static IntPtr NewGlobalRef(IntPtr handle) => NewLocalRef(Deref(handle));

        public static void DeleteLocalRef(IntPtr handle)
        {
            lock (gate)
                refs.Remove(handle);
        }

        /// <summary>
        /// A global reference here is just another entry in the same table as local ones, and
        /// deleting it only removes that entry, so nothing tells the two kinds apart as real JNI
        /// does.
        /// </summary>
        public static void DeleteGlobalRef(IntPtr handle) => DeleteLocalRef(handle);

        /// <summary>The Java object a reference stands for (null for 0).</summary>
        public static object Deref(IntPtr handle)
        {
            if (handle == IntPtr.Zero)
                return null;
            lock (gate) {
                // An unknown or deleted handle throws ArgumentException here, while in real JNI
                // the use of a deleted reference is undefined.
                if (!refs.TryGetValue(handle, out var value))
                    throw new ArgumentException($"JNI reference 0x{(long)handle:x} is not valid (deleted or never made).");
                return value;
            }
        }

        public static IntPtr ToLocalJniHandle(IJavaObject value)
        {
            return value == null || value.Handle == IntPtr.Zero ? IntPtr.Zero : NewGlobalRef(value.Handle);
        }

        // --- peers ------------------------------------------------------------------------------

        internal static void RegisterPeer(object javaObject, IJavaObject peer)
        {
            lock (gate)
                peers.AddOrUpdate(javaObject, peer);
        }

        public static IJavaObject PeerOf(object javaObject)
        {
            if (javaObject is IJavaObject own)
                return own; // a managed object that is its own Java object
            if (javaObject == null)
                return null;
            lock (gate)
                return peers.TryGetValue(javaObject, out var peer) ? peer : null;
        }

        /// <summary>The managed peer of a Java object, of type <paramref name="type"/> or a subtype.</summary>
        public static IJavaObject GetObject(IntPtr handle, JniHandleOwnership transfer, Type type)
        {
            if (handle == IntPtr.Zero)
                return null;
            var javaObject = Deref(handle);
            var peer = PeerOf(javaObject);
            if (peer == null || !type.IsInstanceOfType(peer)) {
                var peerType = PeerType(javaObject, type);
                peer = (IJavaObject)Activator.CreateInstance(peerType, All, null, new object[] { handle, JniHandleOwnership.DoNotTransfer }, null);
            }
            if (transfer != JniHandleOwnership.DoNotTransfer)
                DeleteLocalRef(handle);
            return peer;
        }

        static Type PeerType(object javaObject, Type wanted)
        {
            for (var t = javaObject.GetType(); t != null; t = t.BaseType) {
                var name = JavaName(t);
                if (name == null)
                    continue;
                var bound = Java.Interop.TypeManager.Lookup(name) ?? BindingType(name);
                if (bound != null && wanted.IsAssignableFrom(bound))
                    return bound;
            }
            if (wanted.IsInterface)
                return wanted.Assembly.GetType(wanted.FullName + "Invoker", true);
            return wanted.IsAbstract ? typeof(Java.Lang.Object) : wanted;
        }

        /// <summary>What a managed value is on the Java side (IJavaObject: its Java object).</summary>
        public static object ToJava(object value) => value is IJavaObject o ? Deref(o.Handle) : value;

        /// <summary>What a Java value is on the managed side (a Java object: its peer).</summary>
        public static object ToManaged(object javaObject)
        {
            if (javaObject == null || javaObject is string || javaObject.GetType().IsPrimitive)
                return javaObject;
            return PeerOf(javaObject) ?? GetObject(NewLocalRef(javaObject), JniHandleOwnership.TransferLocalRef, typeof(Java.Lang.Object));
        }

        // --- classes and members ----------------------------------------------------------------

        static string JavaName(MemberInfo t)
        {
            var r = t.GetCustomAttribute<RegisterAttribute>(false);
            return r == null || r.DoNotGenerateAcw ? null : r.Name;
        }

        static void Scan()
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies()) {
                if (asm.IsDynamic || !scanned.Add(asm))
                    continue;
                Type[] types;
                try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var t in types) {
                    var r = t.GetCustomAttribute<RegisterAttribute>(false);
                    if (r != null)
                        (r.DoNotGenerateAcw ? bindingTypes : javaTypes)[r.Name] = t;
                }
            }
        }

        static Type Lookup(Dictionary<string, Type> table, string name)
        {
            lock (gate) {
                if (!table.TryGetValue(name, out var t)) {
                    Scan();
                    table.TryGetValue(name, out t);
                }
                return t;
            }
        }

        static Type BindingType(string javaName) => Lookup(bindingTypes, javaName);

        public static IntPtr FindClass(string classname)
        {
            var type = Lookup(javaTypes, classname);
            if (type == null)
                throw new TypeLoadException($"java.lang.NoClassDefFoundError: {classname}");
            return NewLocalRef(new JavaClass { Name = classname, Type = type });
        }

        public static IntPtr FindClass(string classname, ref IntPtr cachedJniClassHandle)
        {
            if (cachedJniClassHandle != IntPtr.Zero)
                return cachedJniClassHandle;
            var local = FindClass(classname);
            var global = NewGlobalRef(local);
            DeleteLocalRef(local);
            cachedJniClassHandle = global;
            return global;
        }

        static JavaClass ClassOf(IntPtr jclass) =>
            Deref(jclass) as JavaClass ?? throw new ArgumentException("not a jclass reference");

        static IEnumerable<MemberInfo> MembersOf(Type type)
        {
            var types = new List<Type>();
            for (var t = type; t != null; t = t.BaseType)
                types.Add(t);
            types.AddRange(type.GetInterfaces());
            return types.SelectMany(t => t.GetMembers(All | BindingFlags.DeclaredOnly));
        }

        static IntPtr MemberID(IntPtr jclass, string name, string sig, Func<MemberInfo, bool> match)
        {
            var cls = ClassOf(jclass);
            lock (gate) {
                var known = members.FindIndex(m => m.Class.Type == cls.Type && m.Name == name && m.Signature == sig);
                if (known >= 0)
                    return (IntPtr)(known + 1);
            }
            var member = MembersOf(cls.Type).FirstOrDefault(match)
                ?? throw new MissingMemberException($"java.lang.NoSuchMethodError: {cls.Name}.{name}{sig}");
            lock (gate) {
                members.Add(new JavaMember { Class = cls, Name = name, Signature = sig, Member = member });
                return (IntPtr)members.Count;
            }
        }

        static bool IsRegistered(MemberInfo m, string name, string sig)
        {
            var r = m.GetCustomAttribute<RegisterAttribute>(false);
            return r != null && r.Signature == sig && (name == "<init>" ? m is ConstructorInfo : m is MethodInfo && r.Name == name);
        }

        public static IntPtr GetMethodID(IntPtr kls, string name, string signature) =>
            MemberID(kls, name, signature, m => IsRegistered(m, name, signature) && !(m is MethodInfo mi && mi.IsStatic));

        public static IntPtr GetStaticMethodID(IntPtr kls, string name, string signature) =>
            MemberID(kls, name, signature, m => IsRegistered(m, name, signature) && m is MethodInfo mi && mi.IsStatic);

        /// <summary>
        /// Matches a static field by name alone and ignores the signature, while real JNI matches
        /// both the name and the type signature.
        /// </summary>
        public static IntPtr GetStaticFieldID(IntPtr kls, string name, string signature) =>
            MemberID(kls, name, signature, m => m is FieldInfo f && f.IsStatic && f.Name == name);

        static JavaMember MemberOf(IntPtr id)
        {
            lock (gate) {
                var i = (int)id - 1;
                if (i < 0 || i >= members.Count)
                    throw new ArgumentException("not a method or field ID");
                return members[i];
            }
        }

        // --- calls ------------------------------------------------------------------------------

        static List<string> Parameters(string sig, out string ret)
        {
            var list = new List<string>();
            int i = 1;
            while (sig[i] != ')') {
                int start = i;
                while (sig[i] == '[')
                    i++;
                i = sig[i] == 'L' ? sig.IndexOf(';', i) + 1 : i + 1;
                list.Add(sig.Substring(start, i - start));
            }
            ret = sig.Substring(i + 1);
            return list;
        }

        static object FromJValue(JValue v, string type, Type target)
        {
            // Only boolean (Z) and int (I) are read as primitives; every other type letter, J, F,
            // D, B, C and S included, is taken as a reference and dereferenced, while real JNI
            // carries all eight primitive types in a jvalue.
            switch (type[0]) {
            case 'Z': return v.z;
            case 'I': return v.i;
            default: return target == typeof(IntPtr) ? (object)v.l : Deref(v.l);
            }
        }

        static JValue ToJValue(object value, string type)
        {
            switch (type[0]) {
            case 'Z': return new JValue((bool)value);
            case 'I': return new JValue((int)value);
            default: return new JValue(NewLocalRef(ToJava(value)));
            }
        }

        static object Invoke(MethodBase method, object target, object[] args)
        {
            try {
                return method.Invoke(target, args);
            } catch (TargetInvocationException e) {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        /// <summary>A managed method registered as (name, sig) that Java reaches through its connector.</summary>
        static MethodInfo ManagedOverride(IJavaObject peer, bool own, JavaMember m, out MethodInfo registered)
        {
            registered = MembersOf(peer.GetType()).OfType<MethodInfo>().FirstOrDefault(x => {
                var r = x.GetCustomAttribute<RegisterAttribute>(false);
                return r != null && r.Name == m.Name && r.Signature == m.Signature && !string.IsNullOrEmpty(r.Connector);
            });
            if (registered == null)
                return null;
            if (registered.DeclaringType.IsInterface)
                return own ? registered : null; // an invoker's Java object implements the interface itself
            var baseDef = registered.GetBaseDefinition();
            var impl = peer.GetType().GetMethods(All).FirstOrDefault(x => x.GetBaseDefinition() == baseDef);
            return impl != null && impl.DeclaringType != registered.DeclaringType ? registered : null;
        }

        static unsafe object Call(IntPtr self, IntPtr jclass, IntPtr methodID, JValue* args, out string retType)
        {
            var m = MemberOf(methodID);
            var parms = Parameters(m.Signature, out retType);
            var target = self == IntPtr.Zero ? null : Deref(self);
            var peer = PeerOf(target);
            if (jclass == IntPtr.Zero && peer != null) {
                var registered = default(MethodInfo);
                if (ManagedOverride(peer, target is IJavaObject, m, out registered) != null || target is IJavaObject)
                    return CallManaged(self, registered ?? throw new MissingMemberException($"java.lang.AbstractMethodError: {m.Name}{m.Signature}"), parms, args);
            }
            var method = (MethodBase)m.Member;
            var ps = method.GetParameters();
            var values = new object[parms.Count];
            for (int k = 0; k < values.Length; k++)
                values[k] = FromJValue(args[k], parms[k], ps[k].ParameterType);
            if (method is ConstructorInfo) {
                Invoke(method, target, values);
                return null;
            }
            var result = Invoke(method, method.IsStatic ? null : target, values);
            return retType[0] == 'L' || retType[0] == '[' ? (object)NewLocalRef(result) : result;
        }

        static unsafe object CallManaged(IntPtr self, MethodInfo registered, List<string> parms, JValue* args)
        {
            var connector = registered.GetCustomAttribute<RegisterAttribute>(false).Connector.Split(new[] { ':' }, 2);
            var owner = connector.Length > 1 ? Type.GetType(connector[1], true) : registered.DeclaringType;
            var handler = owner.GetMethod(connector[0], All);
            var dlg = (Delegate)Invoke(handler, null, new object[0]);
            var values = new object[parms.Count + 2];
            // A connector delegate's first argument is the JNIEnv pointer, which real JNI passes
            // as a live environment; here it is always zero, so a handler that reads it gets zero.
            values[0] = IntPtr.Zero;
            values[1] = self;
            for (int k = 0; k < parms.Count; k++)
                values[k + 2] = FromJValue(args[k], parms[k], typeof(IntPtr));
            try {
                return dlg.DynamicInvoke(values);
            } catch (TargetInvocationException e) {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        static unsafe T CallAs<T>(IntPtr self, IntPtr jclass, IntPtr methodID, JValue* args)
        {
            var result = Call(self, jclass, methodID, args, out _);
            return result == null ? default(T) : (T)result;
        }

        public static unsafe IntPtr CallObjectMethod(IntPtr jobject, IntPtr jmethod) => CallObjectMethod(jobject, jmethod, null);
        public static unsafe IntPtr CallObjectMethod(IntPtr jobject, IntPtr jmethod, JValue* parms) => CallAs<IntPtr>(jobject, IntPtr.Zero, jmethod, parms);
        public static unsafe void CallVoidMethod(IntPtr jobject, IntPtr jmethod, JValue* parms) => Call(jobject, IntPtr.Zero, jmethod, parms, out _);
        public static unsafe bool CallBooleanMethod(IntPtr jobject, IntPtr jmethod) => CallBooleanMethod(jobject, jmethod, null);
        public static unsafe bool CallBooleanMethod(IntPtr jobject, IntPtr jmethod, JValue* parms) => CallAs<bool>(jobject, IntPtr.Zero, jmethod, parms);
        public static unsafe int CallIntMethod(IntPtr jobject, IntPtr jmethod) => CallIntMethod(jobject, jmethod, null);
        public static unsafe int CallIntMethod(IntPtr jobject, IntPtr jmethod, JValue* parms) => CallAs<int>(jobject, IntPtr.Zero, jmethod, parms);

        public static unsafe IntPtr CallNonvirtualObjectMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod) => CallNonvirtualObjectMethod(jobject, jclass, jmethod, null);
        public static unsafe IntPtr CallNonvirtualObjectMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod, JValue* parms) => CallAs<IntPtr>(jobject, jclass, jmethod, parms);
        public static unsafe void CallNonvirtualVoidMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod, JValue* parms) => Call(jobject, jclass, jmethod, parms, out _);
        public static unsafe bool CallNonvirtualBooleanMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod) => CallNonvirtualBooleanMethod(jobject, jclass, jmethod, null);
        public static unsafe bool CallNonvirtualBooleanMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod, JValue* parms) => CallAs<bool>(jobject, jclass, jmethod, parms);
        public static unsafe int CallNonvirtualIntMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod) => CallNonvirtualIntMethod(jobject, jclass, jmethod, null);
        public static unsafe int CallNonvirtualIntMethod(IntPtr jobject, IntPtr jclass, IntPtr jmethod, JValue* parms) => CallAs<int>(jobject, jclass, jmethod, parms);

        public static unsafe IntPtr CallStaticObjectMethod(IntPtr jclass, IntPtr jmethod) => CallStaticObjectMethod(jclass, jmethod, null);
        public static unsafe IntPtr CallStaticObjectMethod(IntPtr jclass, IntPtr jmethod, JValue* parms) => CallAs<IntPtr>(IntPtr.Zero, jclass, jmethod, parms);
        public static unsafe void CallStaticVoidMethod(IntPtr jclass, IntPtr jmethod) => CallStaticVoidMethod(jclass, jmethod, null);
        public static unsafe void CallStaticVoidMethod(IntPtr jclass, IntPtr jmethod, JValue* parms) => Call(IntPtr.Zero, jclass, jmethod, parms, out _);

        public static IntPtr GetStaticObjectField(IntPtr jclass, IntPtr jfieldID)
        {
            return NewLocalRef(((FieldInfo)MemberOf(jfieldID).Member).GetValue(null));
        }

        /// <summary>
        /// For the Java side of the stand-ins: calls a method of a Java object (a stand-in or a managed
        /// object such as a callback) by interface or class, name and signature, as Java code would.
        /// </summary>
        public static unsafe object CallJava(object target, string classname, string name, string sig, params object[] args)
        {
            var cls = FindClass(classname);
            var self = NewLocalRef(target);
            var parms = Parameters(sig, out var ret);
            var values = new JValue[parms.Count];
            try {
                for (int k = 0; k < values.Length; k++)
                    values[k] = ToJValue(args[k], parms[k]);
                fixed (JValue* p = values) {
                    var result = Call(self, IntPtr.Zero, GetMethodID(cls, name, sig), p, out _);
                    if (!(result is IntPtr h) || ret[0] == 'I')
                        return result;
                    var value = Deref(h);
                    DeleteLocalRef(h);
                    return value;
                }
            } finally {
                for (int k = 0; k < values.Length; k++)
                    if (parms[k][0] == 'L' || parms[k][0] == '[')
                        DeleteLocalRef(values[k].l);
                DeleteLocalRef(self);
                DeleteLocalRef(cls);
            }
        }

        // --- object creation --------------------------------------------------------------------

        public static unsafe IntPtr StartCreateInstance(IntPtr jclass, IntPtr constructorId) => StartCreateInstance(jclass, constructorId, null);
        public static unsafe IntPtr StartCreateInstance(IntPtr jclass, IntPtr constructorId, JValue* constructorParameters)
        {
            return NewLocalRef(RuntimeHelpers.GetUninitializedObject(ClassOf(jclass).Type));
        }

        public static unsafe void FinishCreateInstance(IntPtr instance, IntPtr jclass, IntPtr constructorId) => FinishCreateInstance(instance, jclass, constructorId, null);
        public static unsafe void FinishCreateInstance(IntPtr instance, IntPtr jclass, IntPtr constructorId, JValue* constructorParameters)
        {
            Call(instance, jclass, constructorId, constructorParameters, out _);
        }

        static string JavaClassOf(Type managed)
        {
            for (var t = managed; t != null; t = t.BaseType) {
                var r = t.GetCustomAttribute<RegisterAttribute>(false);
                if (r != null && r.DoNotGenerateAcw)
                    return r.Name;
            }
            throw new TypeLoadException($"{managed} has no Java class");
        }

        /// <summary>A Java object for a managed subclass of a bound class (its Java methods that the subclass overrides reach the overrides).</summary>
        public static unsafe IntPtr StartCreateInstance(Type type, string jniCtorSignature) => StartCreateInstance(type, jniCtorSignature, null);
        public static unsafe IntPtr StartCreateInstance(Type type, string jniCtorSignature, JValue* constructorParameters)
        {
            var cls = FindClass(JavaClassOf(type));
            try {
                return StartCreateInstance(cls, IntPtr.Zero, constructorParameters);
            } finally {
                DeleteLocalRef(cls);
            }
        }

        public static unsafe void FinishCreateInstance(IntPtr instance, string jniCtorSignature) => FinishCreateInstance(instance, jniCtorSignature, null);
        public static unsafe void FinishCreateInstance(IntPtr instance, string jniCtorSignature, JValue* constructorParameters)
        {
            var javaObject = Deref(instance);
            var cls = FindClass(JavaName(javaObject.GetType()));
            try {
                Call(instance, cls, GetMethodID(cls, "<init>", jniCtorSignature), constructorParameters, out _);
            } finally {
                DeleteLocalRef(cls);
            }
        }

        // --- strings and arrays -----------------------------------------------------------------

        public static IntPtr NewString(string text) => NewLocalRef(text);

        public static string GetString(IntPtr value, JniHandleOwnership transfer)
        {
            var text = (string)Deref(value);
            if (transfer != JniHandleOwnership.DoNotTransfer)
                DeleteLocalRef(value);
            return text;
        }

        public static IntPtr NewArray(byte[] array) => array == null ? IntPtr.Zero : NewLocalRef(array.Clone());

        public static Array GetArray(IntPtr array_ptr, JniHandleOwnership transfer, Type element_type)
        {
            var array = (Array)Deref(array_ptr);
            if (transfer != JniHandleOwnership.DoNotTransfer)
                DeleteLocalRef(array_ptr);
            if (array == null)
                return null;
            var copy = Array.CreateInstance(element_type, array.Length);
            Array.Copy(array, copy, array.Length);
            return copy;
        }

        public static void CopyArray(byte[] src, IntPtr dest) => Array.Copy(src, (byte[])Deref(dest), src.Length);

        public static void CopyArray(IntPtr src, byte[] dest) => Array.Copy((byte[])Deref(src), dest, dest.Length);
    }
}
