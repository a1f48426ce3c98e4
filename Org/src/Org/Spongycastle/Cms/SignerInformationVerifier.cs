using System;
using Android.Runtime;

namespace Org.Spongycastle.Cms {
	/// <summary>
	/// <para>General interface for an operator that is able to create verifier objects for the purpose of verifying the signature associated with a CMSSignedData object.</para>
	/// </summary>
	/// <java-name>org/spongycastle/cms/SignerInformationVerifier</java-name>
	[global::Android.Runtime.Register ("org/spongycastle/cms/SignerInformationVerifier", DoNotGenerateAcw=true)]
	public class SignerInformationVerifier : global::Java.Lang.Object {
		internal new static IntPtr java_class_handle;
		internal static new IntPtr class_ref {
			get {
				return JNIEnv.FindClass ("org/spongycastle/cms/SignerInformationVerifier", ref java_class_handle);
			}
		}

		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (SignerInformationVerifier); }
		}

		/// <summary>
		/// No public constructor: a verifier always comes from Java and is wrapped here so it can
		/// be passed to SignerInformation.Verify.
		/// </summary>
		protected SignerInformationVerifier (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

	}
}
