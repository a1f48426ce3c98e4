/*
 * Binds the Java ResultCallback interface in both directions. When Java calls onCancel, onFailure
 * or onSuccess on an object implemented in C#, the runtime asks the invoker for the matching
 * handler delegate. That delegate's static n_ method finds the managed object and forwards the
 * converted argument to it. When C# holds a callback implemented in Java, the invoker's public
 * methods look up the Java method and call it through JNI. Handlers and method IDs are each
 * created on first use and then cached.
 */
using System;
using Android.Runtime;

namespace DK.Zenbenix.Sdk {

	/// <summary>
	/// <para>Receives the outcome of a payment from ZenbeNix.HandleResult: success, failure or cancel.</para>
	/// </summary>
	/// <java-name>
	/// dk/zenbenix/sdk/ResultCallback
	/// </java-name>
	[Register ("dk/zenbenix/sdk/ResultCallback", "", "DK.Zenbenix.Sdk.IResultCallbackInvoker")]
	public partial interface IResultCallback : IJavaObject {

		/// <summary>
		/// Each Register gives the Java method name, its JNI signature and a connector. The
		/// connector is written as handler method, invoker type and assembly, and it yields the
		/// handler delegate for managed implementations.
		/// </summary>
		[Register ("onCancel", "(Ljava/lang/String;)V", "GetOnCancel_Ljava_lang_String_Handler:DK.Zenbenix.Sdk.IResultCallbackInvoker, Org")]
		void OnCancel (string p0);

		[Register ("onFailure", "(Ldk/zenbenix/sdk/model/FailureResult;)V", "GetOnFailure_Ldk_zenbenix_sdk_model_FailureResult_Handler:DK.Zenbenix.Sdk.IResultCallbackInvoker, Org")]
		void OnFailure (global::DK.Zenbenix.Sdk.Model.FailureResult p0);

		[Register ("onSuccess", "(Ldk/zenbenix/sdk/model/SuccessResult;)V", "GetOnSuccess_Ldk_zenbenix_sdk_model_SuccessResult_Handler:DK.Zenbenix.Sdk.IResultCallbackInvoker, Org")]
		void OnSuccess (global::DK.Zenbenix.Sdk.Model.SuccessResult p0);

	}

	/// <summary>
	/// Wraps a Java object that implements ResultCallback, and holds the handlers through which Java
	/// calls a managed implementation (the connectors named in the interface's Register attributes).
	/// </summary>
	[global::Android.Runtime.Register ("dk/zenbenix/sdk/ResultCallback", DoNotGenerateAcw=true)]
	internal class IResultCallbackInvoker : global::Java.Lang.Object, IResultCallback {

		internal static IntPtr java_class_handle;
		internal static IntPtr class_ref {
			get {
				// FindClass stores the class reference in java_class_handle on the first call, so
				// later reads reuse it.
				return JNIEnv.FindClass ("dk/zenbenix/sdk/ResultCallback", ref java_class_handle);
			}
		}

		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (IResultCallbackInvoker); }
		}

		public IResultCallbackInvoker (IntPtr handle, JniHandleOwnership transfer) : base (handle, transfer)
		{
		}

		static Delegate cb_onCancel_Ljava_lang_String_;
#pragma warning disable 0169
		static Delegate GetOnCancel_Ljava_lang_String_Handler ()
		{
			// The delegate is built once and kept in the static field, so the same instance is
			// handed out each time and stays referenced while Java may call it.
			if (cb_onCancel_Ljava_lang_String_ == null)
				cb_onCancel_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_OnCancel_Ljava_lang_String_);
			return cb_onCancel_Ljava_lang_String_;
		}

		static void n_OnCancel_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			// DoNotTransfer is used because these references belong to the calling JNI frame, and
			// JNI frees them when the call returns. GetObject only finds or creates the managed
			// wrapper for the object.
			global::DK.Zenbenix.Sdk.IResultCallback __this = global::Java.Lang.Object.GetObject<global::DK.Zenbenix.Sdk.IResultCallback> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string p0 = JNIEnv.GetString (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.OnCancel (p0);
		}
#pragma warning restore 0169

		IntPtr id_onCancel_Ljava_lang_String_;
		public unsafe void OnCancel (string p0)
		{
			// The method ID is cached in this instance's field, so each invoker looks it up once.
			if (id_onCancel_Ljava_lang_String_ == IntPtr.Zero)
				id_onCancel_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "onCancel", "(Ljava/lang/String;)V");
			// NewString makes a local Java string reference, which the finally block deletes even
			// when the Java call throws.
			IntPtr native_p0 = JNIEnv.NewString (p0);
			try {
				// A one-slot JValue array on the stack carries the single argument, and its memory
				// ends with the method.
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (native_p0);
				JNIEnv.CallVoidMethod (Handle, id_onCancel_Ljava_lang_String_, __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_p0);
			}
		}

		static Delegate cb_onFailure_Ldk_zenbenix_sdk_model_FailureResult_;
#pragma warning disable 0169
		static Delegate GetOnFailure_Ldk_zenbenix_sdk_model_FailureResult_Handler ()
		{
			if (cb_onFailure_Ldk_zenbenix_sdk_model_FailureResult_ == null)
				cb_onFailure_Ldk_zenbenix_sdk_model_FailureResult_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_OnFailure_Ldk_zenbenix_sdk_model_FailureResult_);
			return cb_onFailure_Ldk_zenbenix_sdk_model_FailureResult_;
		}

		static void n_OnFailure_Ldk_zenbenix_sdk_model_FailureResult_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::DK.Zenbenix.Sdk.IResultCallback __this = global::Java.Lang.Object.GetObject<global::DK.Zenbenix.Sdk.IResultCallback> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::DK.Zenbenix.Sdk.Model.FailureResult p0 = global::Java.Lang.Object.GetObject<global::DK.Zenbenix.Sdk.Model.FailureResult> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.OnFailure (p0);
		}
#pragma warning restore 0169

		IntPtr id_onFailure_Ldk_zenbenix_sdk_model_FailureResult_;
		public unsafe void OnFailure (global::DK.Zenbenix.Sdk.Model.FailureResult p0)
		{
			if (id_onFailure_Ldk_zenbenix_sdk_model_FailureResult_ == IntPtr.Zero)
				id_onFailure_Ldk_zenbenix_sdk_model_FailureResult_ = JNIEnv.GetMethodID (class_ref, "onFailure", "(Ldk/zenbenix/sdk/model/FailureResult;)V");
			try {
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (p0);
				JNIEnv.CallVoidMethod (Handle, id_onFailure_Ldk_zenbenix_sdk_model_FailureResult_, __args);
			} finally {
				// GC.KeepAlive holds the managed wrapper until the Java call has returned. The
				// JValue carries only the wrapper's raw handle, so collecting the wrapper could
				// release that reference in the middle of the call.
				GC.KeepAlive (p0);
			}
		}

		static Delegate cb_onSuccess_Ldk_zenbenix_sdk_model_SuccessResult_;
#pragma warning disable 0169
		static Delegate GetOnSuccess_Ldk_zenbenix_sdk_model_SuccessResult_Handler ()
		{
			if (cb_onSuccess_Ldk_zenbenix_sdk_model_SuccessResult_ == null)
				cb_onSuccess_Ldk_zenbenix_sdk_model_SuccessResult_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_OnSuccess_Ldk_zenbenix_sdk_model_SuccessResult_);
			return cb_onSuccess_Ldk_zenbenix_sdk_model_SuccessResult_;
		}

		static void n_OnSuccess_Ldk_zenbenix_sdk_model_SuccessResult_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			global::DK.Zenbenix.Sdk.IResultCallback __this = global::Java.Lang.Object.GetObject<global::DK.Zenbenix.Sdk.IResultCallback> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::DK.Zenbenix.Sdk.Model.SuccessResult p0 = global::Java.Lang.Object.GetObject<global::DK.Zenbenix.Sdk.Model.SuccessResult> (native_p0, JniHandleOwnership.DoNotTransfer);
			__this.OnSuccess (p0);
		}
#pragma warning restore 0169

		IntPtr id_onSuccess_Ldk_zenbenix_sdk_model_SuccessResult_;
		public unsafe void OnSuccess (global::DK.Zenbenix.Sdk.Model.SuccessResult p0)
		{
			if (id_onSuccess_Ldk_zenbenix_sdk_model_SuccessResult_ == IntPtr.Zero)
				id_onSuccess_Ldk_zenbenix_sdk_model_SuccessResult_ = JNIEnv.GetMethodID (class_ref, "onSuccess", "(Ldk/zenbenix/sdk/model/SuccessResult;)V");
			try {
				JValue* __args = stackalloc JValue [1];
				// As in OnFailure, the argument goes over as its handle and is kept alive until
				// the call returns.
				__args [0] = new JValue (p0);
				JNIEnv.CallVoidMethod (Handle, id_onSuccess_Ldk_zenbenix_sdk_model_SuccessResult_, __args);
			} finally {
				GC.KeepAlive (p0);
			}
		}

	}
}
