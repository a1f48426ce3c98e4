/*
 * Wraps a Java builder for digest-calculator providers, giving managed code a no-argument
 * constructor over JNI and a protected constructor that adopts an existing Java reference.
 */
using System;
using Android.Runtime;

namespace Org.Spongycastle.Operator.Jcajce {
	/// <summary>
	/// <para>Builder class for DigestCalculatorProvider objects.</para>
	/// </summary>
	/// <java-name>org/spongycastle/operator/jcajce/JcaDigestCalculatorProviderBuilder</java-name>
	[global::Android.Runtime.Register ("org/spongycastle/operator/jcajce/JcaDigestCalculatorProviderBuilder", DoNotGenerateAcw=true)]
	public class JcaDigestCalculatorProviderBuilder : global::Java.Lang.Object {
		/// <summary>
		/// Holds the JNI class reference after its first lookup through class_ref.
		/// </summary>
		internal new static IntPtr java_class_handle;
		internal static new IntPtr class_ref {
			get {
				return JNIEnv.FindClass ("org/spongycastle/operator/jcajce/JcaDigestCalculatorProviderBuilder"
				, ref java_class_handle);
			}
		}

		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (JcaDigestCalculatorProviderBuilder); }
		}

		protected JcaDigestCalculatorProviderBuilder (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		/// <summary>
		/// Cached ID of the Java ()V constructor; zero until the first instance of exactly this
		/// type is built.
		/// </summary>
		static IntPtr id_ctor;
// Metadata.xml XPath constructor reference: path="/api/package[@name='org.spongycastle.operator.jcajce']/class[@name='JcaDigestCalculatorProviderBuilder']/constructor[@name='JcaDigestCalculatorProviderBuilder' and count(parameter)=0]"
		[global::Android.Runtime.Register (".ctor", "()V", "")]
		public JcaDigestCalculatorProviderBuilder () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// If the wrapper already has a handle, the Java object exists and nothing more is
			// done.
			if (Handle != IntPtr.Zero)
				return;

			try {
				// Example: a class deriving from this one reaches here with GetType() differing,
				// so its own Java class is instantiated with signature ()V.
				if (GetType () != typeof (JcaDigestCalculatorProviderBuilder)) {
					SetHandle (
						    JNIEnv.StartCreateInstance (GetType (), "()V"), JniHandleOwnership.TransferLocalRef);
					JNIEnv.FinishCreateInstance (Handle, "()V");
					return;
				}

				if (id_ctor == IntPtr.Zero)
					id_ctor = JNIEnv.GetMethodID (class_ref, "<init>", "()V");
				SetHandle (
				    JNIEnv.StartCreateInstance (class_ref, id_ctor),
					JniHandleOwnership.TransferLocalRef);
				// Runs the Java constructor on the object allocated above, whose local reference
				// SetHandle took over.
				JNIEnv.FinishCreateInstance (Handle,
				    class_ref,
				    id_ctor);
			} finally {
			}
		}
	}
}
