// Stand-in for Mono.Android's Java.Lang.Throwable and Java.Lang.Exception: a System.Exception that is
// the peer of a Java exception object of the stand-in VM (JavaThrowable below is that object's class).
using System;
using Android.Runtime;

namespace Java.Lang
{
    public class Throwable : System.Exception, IJavaObject
    {
        IntPtr handle;

        public Throwable(IntPtr handle, JniHandleOwnership transfer)
        {
            SetHandle(handle, transfer);
        }

        public IntPtr Handle => handle;

        protected virtual IntPtr ThresholdClass => IntPtr.Zero;

        protected virtual Type ThresholdType => typeof(Throwable);

        protected void SetHandle(IntPtr value, JniHandleOwnership transfer)
        {
            handle = JavaPeer.Bind(this, value, transfer);
        }

        public override string Message => (JNIEnv.Deref(handle) as JavaThrowable)?.getMessage() ?? base.Message;

        public void Dispose()
        {
            JNIEnv.DeleteGlobalRef(handle);
            handle = IntPtr.Zero;
        }
    }

    public class Exception : Throwable
    {
        public Exception(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
    }

    /// <summary>The Java side of java.lang.Throwable (and java.lang.Exception) in the stand-in VM.</summary>
    [Register("java/lang/Throwable")]
    public class JavaThrowable
    {
        readonly string message;
        public readonly object Cause;

        public JavaThrowable(string message, object cause)
        {
            this.message = message;
            Cause = cause;
        }

        [Register("getMessage", "()Ljava/lang/String;", "")]
        public string getMessage() => message;
    }
}
