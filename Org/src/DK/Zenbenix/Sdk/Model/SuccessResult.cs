/*
 * Reads the two string fields of a Java SuccessResult through JNI. Each getter looks up its Java
 * method once, caches the ID in a static field, calls the method on this object's handle and
 * converts the returned string.
 */
using System;
using Android.Runtime;

namespace DK.Zenbenix.Sdk.Model {

	/// <summary>
	/// <para>The result of an approved payment: the merchant's order id and the ZenbeNix transaction id.</para>
	/// </summary>
	/// <java-name>
	/// dk/zenbenix/sdk/model/SuccessResult
	/// </java-name>
	[global::Android.Runtime.Register ("dk/zenbenix/sdk/model/SuccessResult", DoNotGenerateAcw=true)]
	public sealed class SuccessResult : global::Java.Lang.Object {

		internal static IntPtr java_class_handle;
		internal static IntPtr class_ref {
			get {
				return JNIEnv.FindClass ("dk/zenbenix/sdk/model/SuccessResult", ref java_class_handle);
			}
		}

		protected override global::System.IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (SuccessResult); }
		}

		/// <summary>
		/// The constructor is internal, so the wrapper is made around an existing Java object, such
		/// as the argument passed to onSuccess. C# code has no constructor that creates a new one.
		/// </summary>
		internal SuccessResult (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		static IntPtr id_getOrderId;
		public unsafe string OrderId {
			[Register ("getOrderId", "()Ljava/lang/String;", "")]
			get {
				if (id_getOrderId == IntPtr.Zero)
					id_getOrderId = JNIEnv.GetMethodID (class_ref, "getOrderId", "()Ljava/lang/String;");
				try {
					return JNIEnv.GetString (JNIEnv.CallObjectMethod  (Handle, id_getOrderId), JniHandleOwnership.TransferLocalRef);
				} finally {
				}
			}
		}

		static IntPtr id_getTransactionId;
		public unsafe string TransactionId {
			[Register ("getTransactionId", "()Ljava/lang/String;", "")]
			get {
				if (id_getTransactionId == IntPtr.Zero)
					id_getTransactionId = JNIEnv.GetMethodID (class_ref, "getTransactionId", "()Ljava/lang/String;");
				try {
					// GetString with TransferLocalRef copies the text and deletes the local
					// reference, so repeated reads do not pile up references.
					return JNIEnv.GetString (JNIEnv.CallObjectMethod  (Handle, id_getTransactionId), JniHandleOwnership.TransferLocalRef);
				} finally {
				}
			}
		}

	}
}
