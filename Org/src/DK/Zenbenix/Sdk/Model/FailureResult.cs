/*
 * Reads a Java FailureResult through JNI. Each property getter resolves the method ID of its Java
 * getter on first use, calls it on this object's handle and converts the result: an int is
 * returned directly and strings become managed strings.
 */
using System;
using Android.Runtime;

namespace DK.Zenbenix.Sdk.Model {

	/// <summary>
	/// <para>The result of a failed payment: the order id, one of the ZenbeNix.ErrorResultCode* values and a message.</para>
	/// </summary>
	/// <java-name>
	/// dk/zenbenix/sdk/model/FailureResult
	/// </java-name>
	[global::Android.Runtime.Register ("dk/zenbenix/sdk/model/FailureResult", DoNotGenerateAcw=true)]
	public sealed class FailureResult : global::Java.Lang.Object {

		internal static IntPtr java_class_handle;
		internal static IntPtr class_ref {
			get {
				return JNIEnv.FindClass ("dk/zenbenix/sdk/model/FailureResult", ref java_class_handle);
			}
		}

		protected override global::System.IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (FailureResult); }
		}

		internal FailureResult (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		static IntPtr id_getErrorCode;
		public unsafe int ErrorCode {
			[Register ("getErrorCode", "()I", "")]
			get {
				// Method IDs are static because they belong to the Java class rather than to one
				// instance, so all wrappers share a single lookup.
				if (id_getErrorCode == IntPtr.Zero)
					id_getErrorCode = JNIEnv.GetMethodID (class_ref, "getErrorCode", "()I");
				try {
					return JNIEnv.CallIntMethod  (Handle, id_getErrorCode);
				} finally {
				}
			}
		}

		static IntPtr id_getErrorMessage;
		public unsafe string ErrorMessage {
			[Register ("getErrorMessage", "()Ljava/lang/String;", "")]
			get {
				if (id_getErrorMessage == IntPtr.Zero)
					id_getErrorMessage = JNIEnv.GetMethodID (class_ref, "getErrorMessage", "()Ljava/lang/String;");
				try {
					// CallObjectMethod returns a local reference to a Java string. GetString
					// copies its text into a managed string and, with TransferLocalRef, deletes
					// that reference.
					return JNIEnv.GetString (JNIEnv.CallObjectMethod  (Handle, id_getErrorMessage), JniHandleOwnership.TransferLocalRef);
				} finally {
				}
			}
		}

		static IntPtr id_getOrderId;
		public unsafe string OrderId {
			[Register ("getOrderId", "()Ljava/lang/String;", "")]
			get {
				if (id_getOrderId == IntPtr.Zero)
					id_getOrderId = JNIEnv.GetMethodID (class_ref, "getOrderId", "()Ljava/lang/String;");
				try {
					// This follows the same pattern as ErrorMessage, so the local reference is
					// released on each read.
					return JNIEnv.GetString (JNIEnv.CallObjectMethod  (Handle, id_getOrderId), JniHandleOwnership.TransferLocalRef);
				} finally {
				}
			}
		}

	}
}
