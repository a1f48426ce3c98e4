// Stand-in for Mono.Android's Java.Lang.Object: the base of every Java-side object.
// An object made with the public constructor (the Android stand-ins, the app's own Java.Lang.Object
// subclasses) is its own Java object: its Handle is made on first use. A binding wrapper made with
// (handle, transfer) is the peer of a Java object of the stand-in VM (see Android.Runtime.JNIEnv).
using System;
using Android.Runtime;

namespace Java.Lang
{
    public partial class Object : IJavaObject
    {
        IntPtr handle;
        readonly bool ownJavaObject;

        public Object() { ownJavaObject = true; }

        public Object(IntPtr handle, JniHandleOwnership transfer)
        {
            SetHandle(handle, transfer);
        }

        public IntPtr Handle {
            get {
                if (handle == IntPtr.Zero && ownJavaObject) {
                    handle = JNIEnv.NewLocalRef(this);
                    JNIEnv.RegisterPeer(this, this);
                }
                return handle;
            }
        }

        protected virtual IntPtr ThresholdClass => IntPtr.Zero;

        protected virtual Type ThresholdType => typeof(Object);

        protected void SetHandle(IntPtr value, JniHandleOwnership transfer)
        {
            handle = JavaPeer.Bind(this, value, transfer);
        }

        public static T GetObject<T>(IntPtr handle, JniHandleOwnership transfer) where T : class, IJavaObject
        {
            return (T)JNIEnv.GetObject(handle, transfer, typeof(T));
        }

        public static T GetObject<T>(IntPtr jnienv, IntPtr handle, JniHandleOwnership transfer) where T : class, IJavaObject
        {
            return GetObject<T>(handle, transfer);
        }

        public void Dispose()
        {
            JNIEnv.DeleteGlobalRef(handle);
            handle = IntPtr.Zero;
        }
    }

    static class JavaPeer
    {
        /// <summary>Takes a reference of its own to the Java object and becomes its peer.</summary>
        internal static IntPtr Bind(IJavaObject peer, IntPtr value, JniHandleOwnership transfer)
        {
            if (value == IntPtr.Zero)
                return IntPtr.Zero;
            var global = JNIEnv.NewGlobalRef(value);
            if (transfer != JniHandleOwnership.DoNotTransfer)
                JNIEnv.DeleteLocalRef(value);
            JNIEnv.RegisterPeer(JNIEnv.Deref(global), peer);
            return global;
        }
    }
}
