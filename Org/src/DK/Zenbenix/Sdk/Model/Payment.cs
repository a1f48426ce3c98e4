/*
 * Wraps a Java Payment that C# code creates and fills in. The public constructor builds a new Java
 * instance, and the OrderId and ProductPrice properties read and write its fields through the Java
 * getters and setters. Each accessor caches its method ID in a static field on first use. Values
 * are passed over on every call, so the Java object holds the state and the wrapper holds none.
 */
using System;
using Android.Runtime;

namespace DK.Zenbenix.Sdk.Model {

	/// <summary>
	/// <para>A payment to request from the ZenbeNix app: the price and the merchant's order id.</para>
	/// </summary>
	/// <java-name>
	/// dk/zenbenix/sdk/model/Payment
	/// </java-name>
	[global::Android.Runtime.Register ("dk/zenbenix/sdk/model/Payment", DoNotGenerateAcw=true)]
	public sealed class Payment : global::Java.Lang.Object {

		internal static IntPtr java_class_handle;
		internal static IntPtr class_ref {
			get {
				return JNIEnv.FindClass ("dk/zenbenix/sdk/model/Payment", ref java_class_handle);
			}
		}

		protected override global::System.IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (Payment); }
		}

		/// <summary>
		/// Wraps an existing Java Payment that arrives as a JNI handle, without creating a new Java
		/// object.
		/// </summary>
		internal Payment (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		static IntPtr id_ctor;
		[Register (".ctor", "()V", "")]
		public unsafe Payment () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			if (Handle != IntPtr.Zero)
				return;

			try {
				if (id_ctor == IntPtr.Zero)
					id_ctor = JNIEnv.GetMethodID (class_ref, "<init>", "()V");
				// StartCreateInstance makes the Java object, and SetHandle with TransferLocalRef
				// gives the wrapper ownership of that reference. FinishCreateInstance then runs
				// the no-argument constructor on it.
				SetHandle (
						global::Android.Runtime.JNIEnv.StartCreateInstance (class_ref, id_ctor),
						JniHandleOwnership.TransferLocalRef);
				JNIEnv.FinishCreateInstance (Handle, class_ref, id_ctor);
			} finally {
			}
		}

		static IntPtr id_getOrderId;
		static IntPtr id_setOrderId_Ljava_lang_String_;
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
			[Register ("setOrderId", "(Ljava/lang/String;)V", "")]
			set {
				if (id_setOrderId_Ljava_lang_String_ == IntPtr.Zero)
					id_setOrderId_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "setOrderId", "(Ljava/lang/String;)V");
				// The Java string is a local reference that is deleted in the finally block, so a
				// failed call does not leave it open.
				IntPtr native_value = JNIEnv.NewString (value);
				try {
					JValue* __args = stackalloc JValue [1];
					__args [0] = new JValue (native_value);
					JNIEnv.CallVoidMethod  (Handle, id_setOrderId_Ljava_lang_String_, __args);
				} finally {
					JNIEnv.DeleteLocalRef (native_value);
				}
			}
		}

		static IntPtr id_getProductPrice;
		static IntPtr id_setProductPrice_Ljava_math_BigDecimal_;
		public unsafe global::Java.Math.BigDecimal ProductPrice {
			[Register ("getProductPrice", "()Ljava/math/BigDecimal;", "")]
			get {
				if (id_getProductPrice == IntPtr.Zero)
					id_getProductPrice = JNIEnv.GetMethodID (class_ref, "getProductPrice", "()Ljava/math/BigDecimal;");
				try {
					// The returned BigDecimal is wrapped as a Java.Math.BigDecimal, which takes
					// ownership of the local reference.
					return global::Java.Lang.Object.GetObject<global::Java.Math.BigDecimal> (JNIEnv.CallObjectMethod  (Handle, id_getProductPrice), JniHandleOwnership.TransferLocalRef);
				} finally {
				}
			}
			[Register ("setProductPrice", "(Ljava/math/BigDecimal;)V", "")]
			set {
				if (id_setProductPrice_Ljava_math_BigDecimal_ == IntPtr.Zero)
					id_setProductPrice_Ljava_math_BigDecimal_ = JNIEnv.GetMethodID (class_ref, "setProductPrice", "(Ljava/math/BigDecimal;)V");
				try {
					JValue* __args = stackalloc JValue [1];
					__args [0] = new JValue (value);
					JNIEnv.CallVoidMethod  (Handle, id_setProductPrice_Ljava_math_BigDecimal_, __args);
				} finally {
					// KeepAlive stops the BigDecimal wrapper from being collected before
					// setProductPrice returns, because only its handle sits in the argument slot.
					GC.KeepAlive (value);
				}
			}
		}

	}
}
