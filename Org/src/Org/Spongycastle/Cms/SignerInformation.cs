/*
 * Wraps a Java signer-information object and exposes its verify method, which takes a verifier and
 * returns a boolean. Managed calls go from Verify through a cached method ID to Java, while the
 * handler method and n_Verify carry Java calls back to a managed override.
 */
using System;
using Android.Runtime;

namespace Org.Spongycastle.Cms {
	/// <summary>
	/// <para>an expanded SignerInfo block from a CMS Signed message</para>
	/// </summary>
	/// <java-name>org/spongycastle/cms/SignerInformation</java-name>
	[global::Android.Runtime.Register ("org/spongycastle/cms/SignerInformation", DoNotGenerateAcw=true)]
	public class SignerInformation : global::Java.Lang.Object {
		internal new static IntPtr java_class_handle;
		internal static new IntPtr class_ref {
			get {
				return JNIEnv.FindClass ("org/spongycastle/cms/SignerInformation", ref java_class_handle);
			}
		}

		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (SignerInformation); }
		}

		/// <summary>
		/// The delegate is built once by the handler method; the method ID is filled by the first
		/// Verify call.
		/// </summary>
		static Delegate cb_verify_Lorg_spongycastle_cms_SignerInformationVerifier_;
		static IntPtr id_verify_Lorg_spongycastle_cms_SignerInformationVerifier_;
// Metadata.xml XPath method reference: path="/api/package[@name='org.spongycastle.cms']/class[@name='SignerInformation']/method[@name='verify' and count(parameter)=1 and parameter[1][@type='org.spongycastle.cms.SignerInformationVerifier']]"
		[global::Android.Runtime.Register ("verify", "(Lorg/spongycastle/cms/SignerInformationVerifier;)Z", "GetVerify_Lorg_spongycastle_cms_SignerInformationVerifier_Handler")]
		public virtual unsafe bool Verify (global::Org.Spongycastle.Cms.SignerInformationVerifier verifier)
		{
			if (id_verify_Lorg_spongycastle_cms_SignerInformationVerifier_ == IntPtr.Zero)
				id_verify_Lorg_spongycastle_cms_SignerInformationVerifier_ = JNIEnv.GetMethodID (class_ref, "verify", "(Lorg/spongycastle/cms/SignerInformationVerifier;)Z");
			try {
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (verifier);

				bool __ret;
				// Example: with a managed subclass overriding Verify, GetType() differs from
				// ThresholdType, so the non-virtual call runs the Java verify instead of recursing
				// into the override.
				if (GetType () == ThresholdType)
					__ret = JNIEnv.CallBooleanMethod  (Handle, id_verify_Lorg_spongycastle_cms_SignerInformationVerifier_, __args);
				else
					__ret = JNIEnv.CallNonvirtualBooleanMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "verify", "(Lorg/spongycastle/cms/SignerInformationVerifier;)Z"), __args);
				return __ret;
			} finally {
				// Keeps the verifier wrapper reachable until the Java call finishes, so its Java
				// reference is not released while still in use.
				GC.KeepAlive (verifier);
			}
		}

		static Delegate GetVerify_Lorg_spongycastle_cms_SignerInformationVerifier_Handler ()
		{
			if (cb_verify_Lorg_spongycastle_cms_SignerInformationVerifier_ == null)
				cb_verify_Lorg_spongycastle_cms_SignerInformationVerifier_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, bool>) n_Verify_Lorg_spongycastle_cms_SignerInformationVerifier_);
			return cb_verify_Lorg_spongycastle_cms_SignerInformationVerifier_;
		}

		/// <summary>
		/// Java calls this when verify reaches an object with a managed override; both handles are
		/// wrapped without taking ownership, since Java still owns them.
		/// </summary>
		static bool n_Verify_Lorg_spongycastle_cms_SignerInformationVerifier_ (IntPtr jnienv, IntPtr native__this, IntPtr native_verifier)
		{
			global::Org.Spongycastle.Cms.SignerInformation __this = global::Java.Lang.Object.GetObject<global::Org.Spongycastle.Cms.SignerInformation> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Org.Spongycastle.Cms.SignerInformationVerifier verifier = global::Java.Lang.Object.GetObject<global::Org.Spongycastle.Cms.SignerInformationVerifier> (native_verifier, JniHandleOwnership.DoNotTransfer);
			// The boolean goes back to Java as is, with no handle conversion.
			bool __ret = __this.Verify (verifier);
			return __ret;
		}

		protected SignerInformation (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

	}
}
