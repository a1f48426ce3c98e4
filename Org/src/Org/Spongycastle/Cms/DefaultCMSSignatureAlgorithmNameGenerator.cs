/*
 * Wraps a Java signature-algorithm name generator so managed code can create one with the
 * no-argument constructor over JNI, or wrap an existing Java reference.
 */
using System;
using Android.Runtime;

namespace Org.Spongycastle.Cms {
	/// <java-name>org/spongycastle/cms/DefaultCMSSignatureAlgorithmNameGenerator</java-name>
	[global::Android.Runtime.Register ("org/spongycastle/cms/DefaultCMSSignatureAlgorithmNameGenerator", DoNotGenerateAcw=true)]
	public class DefaultCMSSignatureAlgorithmNameGenerator : global::Java.Lang.Object {
		internal new static IntPtr java_class_handle;
		internal static new IntPtr class_ref {
			get {
				return JNIEnv.FindClass ("org/spongycastle/cms/DefaultCMSSignatureAlgorithmNameGenerator", ref java_class_handle);
			}
		}

		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (DefaultCMSSignatureAlgorithmNameGenerator); }
		}

		protected DefaultCMSSignatureAlgorithmNameGenerator (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		/// <summary>
		/// Method ID of the Java no-argument constructor, cached after first construction.
		/// </summary>
		static IntPtr id_ctor;
// Metadata.xml XPath constructor reference: path="/api/package[@name='org.spongycastle.cms']/class[@name='DefaultCMSSignatureAlgorithmNameGenerator']/constructor[@name='DefaultCMSSignatureAlgorithmNameGenerator' and count(parameter)=0]"
		[global::Android.Runtime.Register (".ctor", "()V", "")]
		public DefaultCMSSignatureAlgorithmNameGenerator () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// An already-bound handle means the Java object exists, so creation is skipped.
			if (Handle != IntPtr.Zero)
				return;

			try {
				// Subclasses take this branch and instantiate their own Java class with signature
				// ()V, meaning no arguments and a void return.
				if (GetType () != typeof (DefaultCMSSignatureAlgorithmNameGenerator)) {
					SetHandle (
						    JNIEnv.StartCreateInstance (GetType (), "()V"), JniHandleOwnership.TransferLocalRef);
					JNIEnv.FinishCreateInstance (Handle, "()V");
					return;
				}

				if (id_ctor == IntPtr.Zero)
					id_ctor = JNIEnv.GetMethodID (class_ref, "<init>", "()V");
				// Allocation comes first and the constructor call second, so Handle is set before
				// any Java constructor code runs.
				SetHandle (
				    JNIEnv.StartCreateInstance (class_ref, id_ctor),
					JniHandleOwnership.TransferLocalRef);
				JNIEnv.FinishCreateInstance (Handle,
				    class_ref,
				    id_ctor);
			} finally {
			}
		}

	}
}
