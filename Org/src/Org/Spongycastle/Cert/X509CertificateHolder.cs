/*
 * Wraps a Java certificate-holder object with no members of its own; its only constructor wraps an
 * existing Java reference.
 */
using System;
using Android.Runtime;

namespace Org.Spongycastle.Cert {
	/// <java-name>org/spongycastle/cert/X509CertificateHolder</java-name>
	[global::Android.Runtime.Register ("org/spongycastle/cert/X509CertificateHolder", DoNotGenerateAcw=true)]
	public class X509CertificateHolder : global::Java.Lang.Object {
		/// <summary>
		/// Holds the Java class reference once class_ref has looked it up.
		/// </summary>
		internal new static IntPtr java_class_handle;
		internal static new IntPtr class_ref {
			get {
				return JNIEnv.FindClass ("org/spongycastle/cert/X509CertificateHolder", ref java_class_handle);
			}
		}

		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (X509CertificateHolder); }
		}

		protected X509CertificateHolder (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

	}
}
