/*
 * Wraps a Java store of signer-information objects, letting managed code build one from a managed
 * collection and read its signers back as an ICollection. The constructor converts the collection
 * into a Java collection reference, passes it to the Java constructor, and frees that reference
 * afterward; the Signers getter converts the returned Java collection the other way. The handler
 * and n_GetSigners let Java read a managed override of Signers.
 */
using System;
using Android.Runtime;
using System.Collections;

namespace Org.Spongycastle.Cms {
	/// <summary>
	/// <para>a store of SignerInformation objects for a given CMS Signed Data object.</para>
	/// </summary>
	/// <java-name>org/spongycastle/cms/SignerInformationStore</java-name>
	[global::Android.Runtime.Register ("org/spongycastle/cms/SignerInformationStore", DoNotGenerateAcw=true)]
	public class SignerInformationStore : global::Java.Lang.Object {
		internal new static IntPtr java_class_handle;
		internal static new IntPtr class_ref {
			get {
				return JNIEnv.FindClass ("org/spongycastle/cms/SignerInformationStore", ref java_class_handle);
			}
		}

		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (SignerInformationStore); }
		}

		protected SignerInformationStore (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		static IntPtr id_ctor_Ljava_util_Collection_;
// Metadata.xml XPath constructor reference: path="/api/package[@name='org.spongycastle.cms']/class[@name='SignerInformationStore']/constructor[@name='SignerInformationStore' and count(parameter)=1 and parameter[1][@type='java.util.Collection']]"
		[global::Android.Runtime.Register (".ctor", "(Ljava/util/Collection;)V", "")]
		public unsafe SignerInformationStore (global::System.Collections.ICollection signerInfos) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// When the peer is already bound, no Java object is built and no collection is
			// converted.
			if (Handle != IntPtr.Zero)
				return;

			// Turns the managed collection into a Java collection held as a local reference, which
			// the finally block deletes.
			IntPtr native_signerInfos = global::Android.Runtime.JavaCollection.ToLocalJniHandle (signerInfos);
			try {
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (native_signerInfos);
				// Runtime types other than this class construct their own Java class with the same
				// (Collection) signature.
				if (GetType () != typeof (SignerInformationStore)) {
					SetHandle (
						    JNIEnv.StartCreateInstance (GetType (), "(Ljava/util/Collection;)V", __args), JniHandleOwnership.TransferLocalRef);
					JNIEnv.FinishCreateInstance (Handle, "(Ljava/util/Collection;)V", __args);
					return;
				}

				if (id_ctor_Ljava_util_Collection_ == IntPtr.Zero)
					id_ctor_Ljava_util_Collection_ = JNIEnv.GetMethodID (class_ref, "<init>", "(Ljava/util/Collection;)V");
				SetHandle (
				    JNIEnv.StartCreateInstance (class_ref, id_ctor_Ljava_util_Collection_, __args),
					JniHandleOwnership.TransferLocalRef);
				JNIEnv.FinishCreateInstance (Handle,
				    class_ref,
				    id_ctor_Ljava_util_Collection_,
				    __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_signerInfos);
				// KeepAlive holds signerInfos reachable until after the Java constructor has used
				// its converted form.
				global::System.GC.KeepAlive (signerInfos);
			}
		}

		static Delegate cb_getSigners;
		static IntPtr id_getSigners;
		public virtual unsafe global::System.Collections.ICollection Signers {
			// Metadata.xml XPath method reference: path="/api/package[@name='org.spongycastle.cms']/class[@name='SignerInformationStore']/method[@name='getSigners' and count(parameter)=0]"
			[global::Android.Runtime.Register ("getSigners", "()Ljava/util/Collection;", "GetGetSignersHandler")]
			get {
				if (id_getSigners == IntPtr.Zero)
					id_getSigners = JNIEnv.GetMethodID (class_ref, "getSigners", "()Ljava/util/Collection;");
				try {

					// The Java collection comes back as a local reference whose ownership passes
					// to the managed wrapper; a managed subclass gets the non-virtual call
					// instead, avoiding a loop through an overriding Signers.
					if (GetType () == ThresholdType)
						return global::Android.Runtime.JavaCollection.FromJniHandle (JNIEnv.CallObjectMethod  (Handle, id_getSigners), JniHandleOwnership.TransferLocalRef);
					else
						return global::Android.Runtime.JavaCollection.FromJniHandle (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getSigners", "()Ljava/util/Collection;")), JniHandleOwnership.TransferLocalRef);
				} finally {
				}
			}
		}

		/// <summary>
		/// Built once and reused, the delegate is what Java invokes to reach n_GetSigners.
		/// </summary>
		static Delegate GetGetSignersHandler ()
		{
			if (cb_getSigners == null)
				cb_getSigners = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetSigners);
			return cb_getSigners;
		}

		static IntPtr n_GetSigners (IntPtr jnienv, IntPtr native__this)
		{
			global::Org.Spongycastle.Cms.SignerInformationStore __this = global::Java.Lang.Object.GetObject<global::Org.Spongycastle.Cms.SignerInformationStore> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			// Converts the managed collection back into a Java collection local reference for the
			// caller on the Java side.
			return global::Android.Runtime.JavaCollection.ToLocalJniHandle (__this.Signers);
		}

	}
}
