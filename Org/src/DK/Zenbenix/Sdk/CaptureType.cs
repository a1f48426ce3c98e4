using System;
using Android.Runtime;

namespace DK.Zenbenix.Sdk {

	/// <summary>
	/// <para>How a payment is captured (Java enum); read and set through ZenbeNix.CaptureType.</para>
	/// </summary>
	/// <java-name>
	/// dk/zenbenix/sdk/CaptureType
	/// </java-name>
	[global::Android.Runtime.Register ("dk/zenbenix/sdk/CaptureType", DoNotGenerateAcw=true)]
	public sealed class CaptureType : global::Java.Lang.Enum {

		internal static IntPtr java_class_handle;
		internal static IntPtr class_ref {
			get {
				return JNIEnv.FindClass ("dk/zenbenix/sdk/CaptureType", ref java_class_handle);
			}
		}

		protected override global::System.IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (CaptureType); }
		}

		internal CaptureType (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

	}
}
