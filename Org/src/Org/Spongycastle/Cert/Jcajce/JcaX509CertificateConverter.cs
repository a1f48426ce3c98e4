/*
 * Wraps a Java certificate-converter object so managed code can construct it and call setProvider
 * over JNI, and so Java can call back into a managed override. The constructor and SetProvider
 * each cache a JNI method ID in a static field on first use. SetProvider chooses a virtual or
 * non-virtual call by comparing the runtime type with ThresholdType.
 */
using System;
using Android.Runtime;

namespace Org.Spongycastle.Cert.Jcajce {
	/// <summary>
	/// <para>Helper class for creating JcaX509CertificateHolder objects.</para>
	/// </summary>
	/// <java-name>org/spongycastle/cert/jcajce/JcaX509CertificateConverter</java-name>
	[global::Android.Runtime.Register ("org/spongycastle/cert/jcajce/JcaX509CertificateConverter", DoNotGenerateAcw=true)]
	public class JcaX509CertificateConverter : global::Java.Lang.Object {
		/// <summary>
		/// Cached Java class reference, zero until class_ref first resolves it; FindClass reuses it
		/// afterwards.
		/// </summary>
		internal new static IntPtr java_class_handle;
		internal static new IntPtr class_ref {
			get {
				return JNIEnv.FindClass ("org/spongycastle/cert/jcajce/JcaX509CertificateConverter", ref java_class_handle);
			}
		}

		/// <summary>
		/// ThresholdClass and ThresholdType mark this binding's level, so calls from a managed
		/// subclass can target this Java class directly.
		/// </summary>
		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (JcaX509CertificateConverter); }
		}

		protected JcaX509CertificateConverter (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		static IntPtr id_ctor;
// Metadata.xml XPath constructor reference: path="/api/package[@name='org.spongycastle.cert.jcajce']/class[@name='JcaX509CertificateConverter']/constructor[@name='JcaX509CertificateConverter' and count(parameter)=0]"
		[global::Android.Runtime.Register (".ctor", "()V", "")]
		public JcaX509CertificateConverter () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A handle is already set when the peer was bound before this body runs, so no second
			// Java object is created.
			if (Handle != IntPtr.Zero)
				return;

			try {
				// A managed subclass, e.g. class MyConverter : JcaX509CertificateConverter, must
				// instantiate its own Java class rather than this one, so construction goes by its
				// runtime type.
				if (GetType () != typeof (JcaX509CertificateConverter)) {
					SetHandle (
						    JNIEnv.StartCreateInstance (GetType (), "()V"), JniHandleOwnership.TransferLocalRef);
					JNIEnv.FinishCreateInstance (Handle, "()V");
					return;
				}

				if (id_ctor == IntPtr.Zero)
					id_ctor = JNIEnv.GetMethodID (class_ref, "<init>", "()V");
				// Allocation and the constructor call are split so the handle is stored before the
				// Java constructor runs.
				SetHandle (
				    JNIEnv.StartCreateInstance (class_ref, id_ctor),
					JniHandleOwnership.TransferLocalRef);
				JNIEnv.FinishCreateInstance (Handle,
				    class_ref,
				    id_ctor);
			} finally {
			}
		}

		static Delegate cb_setProvider_Ljava_lang_String_;
		static IntPtr id_setProvider_Ljava_lang_String_;
// Metadata.xml XPath method reference: path="/api/package[@name='org.spongycastle.cert.jcajce']/class[@name='JcaX509CertificateConverter']/method[@name='setProvider' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[global::Android.Runtime.Register ("setProvider", "(Ljava/lang/String;)Lorg/spongycastle/cert/jcajce/JcaX509CertificateConverter;", "GetSetProvider_Ljava_lang_String_Handler")]
		public virtual unsafe global::Org.Spongycastle.Cert.Jcajce.JcaX509CertificateConverter SetProvider (string providerName)
		{
			if (id_setProvider_Ljava_lang_String_ == IntPtr.Zero)
				id_setProvider_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "setProvider", "(Ljava/lang/String;)Lorg/spongycastle/cert/jcajce/JcaX509CertificateConverter;");
			// The Java string is a local reference that the finally block deletes even when the
			// call throws.
			IntPtr native_providerName = JNIEnv.NewString (providerName);
			try {
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (native_providerName);


				// For MyConverter overriding SetProvider, a virtual call would land back in the
				// override; the non-virtual call on ThresholdClass runs the Java implementation,
				// looking up its method ID on each call.
				if (GetType () == ThresholdType)
					return global::Java.Lang.Object.GetObject<global::Org.Spongycastle.Cert.Jcajce.JcaX509CertificateConverter> (JNIEnv.CallObjectMethod  (Handle, id_setProvider_Ljava_lang_String_, __args), JniHandleOwnership.TransferLocalRef);
				else
					return global::Java.Lang.Object.GetObject<global::Org.Spongycastle.Cert.Jcajce.JcaX509CertificateConverter> (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setProvider", "(Ljava/lang/String;)Lorg/spongycastle/cert/jcajce/JcaX509CertificateConverter;"), __args), JniHandleOwnership.TransferLocalRef);
			} finally {
				JNIEnv.DeleteLocalRef (native_providerName);
			}
		}

		/// <summary>
		/// Named in the Register attribute; builds the delegate Java uses to reach n_SetProvider
		/// once and returns the same one afterwards.
		/// </summary>
		static Delegate GetSetProvider_Ljava_lang_String_Handler ()
		{
			if (cb_setProvider_Ljava_lang_String_ == null)
				cb_setProvider_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr>) n_SetProvider_Ljava_lang_String_);
			return cb_setProvider_Ljava_lang_String_;
		}

		/// <summary>
		/// Entry point when Java calls setProvider on an object with a managed override: it wraps
		/// the raw handles without taking ownership, runs the virtual SetProvider, and returns a
		/// new local reference.
		/// </summary>
		static IntPtr n_SetProvider_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_providerName)
		{
			global::Org.Spongycastle.Cert.Jcajce.JcaX509CertificateConverter __this = global::Java.Lang.Object.GetObject<global::Org.Spongycastle.Cert.Jcajce.JcaX509CertificateConverter> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string providerName = JNIEnv.GetString (native_providerName, JniHandleOwnership.DoNotTransfer);
			IntPtr __ret = JNIEnv.ToLocalJniHandle (__this.SetProvider (providerName));
			return __ret;
		}

	}
}
