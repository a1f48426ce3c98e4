/*
 * Wraps a Java signature-algorithm identifier finder, offering only construction: a public
 * no-argument constructor that builds the Java object, and a protected one that wraps an existing
 * reference.
 */
using System;
using Android.Runtime;

namespace Org.Spongycastle.Operator {
	/// <summary>
	/// <para>A basic signature algorithm provider with default mappings from algorithm names to identifiers.</para>
	/// </summary>
	/// <java-name>org/spongycastle/operator/DefaultSignatureAlgorithmIdentifierFinder</java-name>
	[global::Android.Runtime.Register ("org/spongycastle/operator/DefaultSignatureAlgorithmIdentifierFinder", DoNotGenerateAcw=true)]
	public class DefaultSignatureAlgorithmIdentifierFinder : global::Java.Lang.Object {
		/// <summary>
		/// Class reference cache; FindClass fills it on first access to class_ref and reuses it
		/// afterwards.
		/// </summary>
		internal new static IntPtr java_class_handle;
		internal static new IntPtr class_ref {
			get {
				return JNIEnv.FindClass ("org/spongycastle/operator/DefaultSignatureAlgorithmIdentifierFinder"
				, ref java_class_handle);
			}
		}

		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (DefaultSignatureAlgorithmIdentifierFinder); }
		}

		protected DefaultSignatureAlgorithmIdentifierFinder (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		static IntPtr id_ctor;
// Metadata.xml XPath constructor reference: path="/api/package[@name='org.spongycastle.operator']/class[@name='DefaultSignatureAlgorithmIdentifierFinder']/constructor[@name='DefaultSignatureAlgorithmIdentifierFinder' and count(parameter)=0]"
		[global::Android.Runtime.Register (".ctor", "()V", "")]
		public DefaultSignatureAlgorithmIdentifierFinder () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// Nothing to create if the wrapper was already bound to a Java object.
			if (Handle != IntPtr.Zero)
				return;

			try {
				// For a derived managed type the Java object is created from that type's own Java
				// class rather than this one.
				if (GetType () != typeof (DefaultSignatureAlgorithmIdentifierFinder)) {
					SetHandle (
						    JNIEnv.StartCreateInstance (GetType (), "()V"), JniHandleOwnership.TransferLocalRef);
					JNIEnv.FinishCreateInstance (Handle, "()V");
					return;
				}

				// Looked up once; later constructions reuse the cached <init> ID.
				if (id_ctor == IntPtr.Zero)
					id_ctor = JNIEnv.GetMethodID (class_ref, "<init>", "()V");
				// The allocated object's local reference is passed to SetHandle, which takes
				// ownership of it, then FinishCreateInstance runs the constructor on it.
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
