/*
 * Exposes the Java enum constant DENMARK as a managed Country. The getter looks up the static
 * field once, reads it through JNI on every access and wraps the reference it gets back.
 */
using System;
using Android.Runtime;

namespace DK.Zenbenix.Sdk {

	/// <summary>
	/// <para>The country whose ZenbeNix app and merchants a payment goes through (Java enum).</para>
	/// </summary>
	/// <java-name>
	/// dk/zenbenix/sdk/Country
	/// </java-name>
	[global::Android.Runtime.Register ("dk/zenbenix/sdk/Country", DoNotGenerateAcw=true)]
	public sealed class Country : global::Java.Lang.Enum {

		static IntPtr DENMARK_jfieldId;

		/// <java-name>
		/// DENMARK
		/// </java-name>
		[Register ("DENMARK")]
		public static global::DK.Zenbenix.Sdk.Country Denmark {
			get {
				// The field ID stays valid for the life of the class, so it is looked up on the
				// first read only.
				if (DENMARK_jfieldId == IntPtr.Zero)
					DENMARK_jfieldId = JNIEnv.GetStaticFieldID (class_ref, "DENMARK", "Ldk/zenbenix/sdk/Country;");
				IntPtr __ret = JNIEnv.GetStaticObjectField (class_ref, DENMARK_jfieldId);
				// TransferLocalRef hands the local reference to the wrapper, which releases it, so
				// a read leaves no reference open.
				return global::Java.Lang.Object.GetObject<global::DK.Zenbenix.Sdk.Country> (__ret, JniHandleOwnership.TransferLocalRef);
			}
		}

		internal static IntPtr java_class_handle;
		internal static IntPtr class_ref {
			get {
				return JNIEnv.FindClass ("dk/zenbenix/sdk/Country", ref java_class_handle);
			}
		}

		protected override global::System.IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (Country); }
		}

		internal Country (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

	}
}
