/*
 * Wraps a Java signed-data object and exposes its signer information store through the SignerInfos
 * property. The getter caches the getSignerInfos method ID, calls it virtually or non-virtually
 * depending on whether the runtime type is this class, and wraps the returned reference;
 * GetGetSignerInfosHandler and n_GetSignerInfos let Java reach a managed override of the getter.
 */
using System;
using Android.Runtime;

namespace Org.Spongycastle.Cms {
	/// <summary>
	/// <para>containing class for an CMS Signed Data object</para>
	/// </summary>
	/// <java-name>org/spongycastle/cms/CMSSignedData</java-name>
	[global::Android.Runtime.Register ("org/spongycastle/cms/CMSSignedData", DoNotGenerateAcw=true)]
	public class CMSSignedData : global::Java.Lang.Object {
		internal new static IntPtr java_class_handle;
		internal static new IntPtr class_ref {
			get {
				return JNIEnv.FindClass ("org/spongycastle/cms/CMSSignedData", ref java_class_handle);
			}
		}

		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (CMSSignedData); }
		}

		/// <summary>
		/// Delegate cache for the Java-to-managed callback; the method ID beside it caches the Java
		/// getter for managed calls.
		/// </summary>
		static Delegate cb_getSignerInfos;
		static IntPtr id_getSignerInfos;
		public virtual unsafe global::Org.Spongycastle.Cms.SignerInformationStore SignerInfos {
			// Metadata.xml XPath method reference: path="/api/package[@name='org.spongycastle.cms']/class[@name='CMSSignedData']/method[@name='getSignerInfos' and count(parameter)=0]"
			[global::Android.Runtime.Register ("getSignerInfos", "()Lorg/spongycastle/cms/SignerInformationStore;", "GetGetSignerInfosHandler")]
			get {
				if (id_getSignerInfos == IntPtr.Zero)
					id_getSignerInfos = JNIEnv.GetMethodID (class_ref, "getSignerInfos", "()Lorg/spongycastle/cms/SignerInformationStore;");
				try {

					// When the runtime type is a managed subclass, the Java getter is called
					// non-virtually so an overriding SignerInfos is not re-entered.
					if (GetType () == ThresholdType)
						return global::Java.Lang.Object.GetObject<global::Org.Spongycastle.Cms.SignerInformationStore> (JNIEnv.CallObjectMethod  (Handle, id_getSignerInfos), JniHandleOwnership.TransferLocalRef);
					else
						return global::Java.Lang.Object.GetObject<global::Org.Spongycastle.Cms.SignerInformationStore> (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getSignerInfos", "()Lorg/spongycastle/cms/SignerInformationStore;")), JniHandleOwnership.TransferLocalRef);
				} finally {
				}
			}
		}

		static Delegate GetGetSignerInfosHandler ()
		{
			if (cb_getSignerInfos == null)
				cb_getSignerInfos = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetSignerInfos);
			return cb_getSignerInfos;
		}

		/// <summary>
		/// Wraps the Java object without taking ownership and returns the property's value to Java
		/// as a new local reference.
		/// </summary>
		static IntPtr n_GetSignerInfos (IntPtr jnienv, IntPtr native__this)
		{
			global::Org.Spongycastle.Cms.CMSSignedData __this = global::Java.Lang.Object.GetObject<global::Org.Spongycastle.Cms.CMSSignedData> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.SignerInfos);
		}

		static IntPtr id_ctor_arrayB;

		/// <summary>
		/// The only constructor: instances wrap a Java reference that already exists.
		/// </summary>
		protected CMSSignedData (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

	}
}
