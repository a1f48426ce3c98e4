// Stand-in for Mono.Android's small JNI types: JValue, JniHandleOwnership, IJavaObject, RegisterAttribute,
// JNINativeWrapper and JavaCollection, as the binding code of Org uses them (see JNIEnv.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }

    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }

    /// <summary>One argument of a JNI call; which field is meant follows from the method's signature.</summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct JValue
    {
        [FieldOffset(0)] internal bool z;
        [FieldOffset(0)] internal int i;
        [FieldOffset(0)] internal IntPtr l;

        public JValue(bool value) : this() { z = value; }
        public JValue(int value) : this() { i = value; }
        public JValue(IntPtr value) : this() { l = value; }
        public JValue(IJavaObject value) : this() { l = value == null ? IntPtr.Zero : value.Handle; }
    }

    /// <summary>
    /// Names the Java class of a type, or the Java name and JNI signature of a member. connector names the
    /// static method that returns the delegate Java calls ("Handler" or "Handler:Type, Assembly").
    /// Types without DoNotGenerateAcw are Java classes of the stand-in runtime (see JNIEnv).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) { Name = name; }
        public RegisterAttribute(string name, string signature, string connector) { Name = name; Signature = signature; Connector = connector; }
        public string Name { get; }
        public string Signature { get; set; }
        public string Connector { get; set; }
        public bool DoNotGenerateAcw { get; set; }
    }

    public static class JNINativeWrapper
    {
        /// <summary>The delegate Java calls into managed code with; the stand-in runtime calls it as it is.</summary>
        public static Delegate CreateDelegate(Delegate dlg)
        {
            if (dlg == null)
                throw new ArgumentNullException(nameof(dlg));
            return dlg;
        }
    }

    /// <summary>A managed view of a java.util.Collection; its items are the peers of the Java elements.</summary>
    public class JavaCollection : Java.Lang.Object, ICollection
    {
        public JavaCollection(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }

        List<object> Items => (List<object>)JNIEnv.Deref(Handle);

        public int Count => Items.Count;
        public bool IsSynchronized => false;
        public object SyncRoot => Items;

        public void CopyTo(Array array, int index)
        {
            foreach (var item in this)
                array.SetValue(item, index++);
        }

        public IEnumerator GetEnumerator()
        {
            foreach (var item in Items.ToArray())
                yield return JNIEnv.ToManaged(item);
        }

        public static JavaCollection FromJniHandle(IntPtr handle, JniHandleOwnership transfer)
        {
            if (handle == IntPtr.Zero)
                return null;
            var peer = JNIEnv.PeerOf(JNIEnv.Deref(handle)) as JavaCollection;
            if (peer != null) {
                if (transfer == JniHandleOwnership.TransferLocalRef)
                    JNIEnv.DeleteLocalRef(handle);
                return peer;
            }
            return new JavaCollection(handle, transfer);
        }

        /// <summary>A new java.util.ArrayList holding the Java objects of the items.</summary>
        public static IntPtr ToLocalJniHandle(ICollection items)
        {
            if (items == null)
                return IntPtr.Zero;
            var list = new List<object>();
            foreach (var item in items)
                list.Add(JNIEnv.ToJava(item));
            return JNIEnv.NewLocalRef(list);
        }
    }
}
