/*
 * Wraps a Java builder for content-verifier providers; managed code can only construct it, either
 * fresh through the no-argument Java constructor or around an existing Java reference.
 */
using System;
using Android.Runtime;

namespace Org.Spongycastle.Operator.Jcajce {
	/// <summary>
	/// <para>Builder class for set up ContentVerifierProviders based on X.509 certificates.</para>
	/// </summary>
	/// <java-name>org/spongycastle/operator/jcajce/JcaContentVerifierProviderBuilder</java-name>
	[global::Android.Runtime.Register ("org/spongycastle/operator/jcajce/JcaContentVerifierProviderBuilder", DoNotGenerateAcw=true)]
	public class JcaContentVerifierProviderBuilder : global::Java.Lang.Object {
		/// <summary>
		/// Static class handle shared by all instances; zero until class_ref is first read.
		/// </summary>
		internal new static IntPtr java_class_handle;
		internal static new IntPtr class_ref {
			get {
				return JNIEnv.FindClass ("org/spongycastle/operator/jcajce/JcaContentVerifierProviderBuilder"
				, ref java_class_handle);
			}
		}

		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (JcaContentVerifierProviderBuilder); }
		}

		/// <summary>
		/// Binds this wrapper to a Java object that already exists instead of creating one.
		/// </summary>
		protected JcaContentVerifierProviderBuilder (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		static IntPtr id_ctor;
// Metadata.xml XPath constructor reference: path="/api/package[@name='org.spongycastle.operator.jcajce']/class[@name='JcaContentVerifierProviderBuilder']/constructor[@name='JcaContentVerifierProviderBuilder' and count(parameter)=0]"
		[global::Android.Runtime.Register (".ctor", "()V", "")]
		public JcaContentVerifierProviderBuilder () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// Early exit when the handle was set before this body ran.
			if (Handle != IntPtr.Zero)
				return;

			try {
				// A derived type creates an object of its own Java class; only this exact type
				// uses the cached constructor ID below.
				if (GetType () != typeof (JcaContentVerifierProviderBuilder)) {
					SetHandle (
						    JNIEnv.StartCreateInstance (GetType (), "()V"), JniHandleOwnership.TransferLocalRef);
					JNIEnv.FinishCreateInstance (Handle, "()V");
					return;
				}

				if (id_ctor == IntPtr.Zero)
					id_ctor = JNIEnv.GetMethodID (class_ref, "<init>", "()V");
				// Two-step creation: allocate first, so the handle is in place, then run the ()V
				// constructor.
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
