/*
 * Wraps a Java exception type so managed code can construct it with a message, or with a message
 * and a cause. Each constructor marshals its arguments into a JValue array, then either creates an
 * instance of a subclass's own Java class or, for this exact type, calls the cached constructor
 * ID, and frees the message string in a finally block.
 */
using System;
using Android.Runtime;

namespace Org.Spongycastle.Cms {
	/// <summary>
	/// <para>an exception class for the base cmsexception</para>
	/// </summary>
	/// <java-name>org/spongycastle/cms/CMSException</java-name>
	[global::Android.Runtime.Register ("org/spongycastle/cms/CMSException", DoNotGenerateAcw=true)]
	public class CMSException : global::Java.Lang.Exception {
		internal new static IntPtr java_class_handle;
		internal static new IntPtr class_ref {
			get {
				return JNIEnv.FindClass ("org/spongycastle/cms/CMSException", ref java_class_handle);
			}
		}

		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			get { return typeof (CMSException); }
		}

		/// <summary>
		/// Used when a Java exception object already exists and only needs a managed wrapper.
		/// </summary>
		protected CMSException (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		/// <summary>
		/// Each constructor signature keeps its own cached method ID, zero until first use.
		/// </summary>
		static IntPtr id_ctor_Ljava_lang_String_;
		static IntPtr id_ctor_Ljava_lang_String_Ljava_lang_Exception_;
// Metadata.xml XPath constructor reference: path="/api/package[@name='org.spongycastle.cms']/class[@name='CMSException']/constructor[@name='CMSException' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[global::Android.Runtime.Register (".ctor", "(Ljava/lang/String;)V", "")]
		public unsafe CMSException (string msg) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// Skips construction when a handle is already present.
			if (Handle != IntPtr.Zero)
				return;

			IntPtr native_msg = JNIEnv.NewString (msg);
			try {
				// One JValue slot for the message reference; stack memory suffices since the array
				// is only read during this constructor.
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (native_msg);
				// A subclass creates its own Java class by signature; e.g. MyCmsError :
				// CMSException would not create a plain CMSException.
				if (GetType () != typeof (CMSException)) {
					SetHandle (
						    JNIEnv.StartCreateInstance (GetType (), "(Ljava/lang/String;)V", __args), JniHandleOwnership.TransferLocalRef);
					JNIEnv.FinishCreateInstance (Handle, "(Ljava/lang/String;)V", __args);
					return;
				}

				if (id_ctor_Ljava_lang_String_ == IntPtr.Zero)
					id_ctor_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "<init>", "(Ljava/lang/String;)V");
				SetHandle (
				    JNIEnv.StartCreateInstance (class_ref, id_ctor_Ljava_lang_String_, __args),
					JniHandleOwnership.TransferLocalRef);
				JNIEnv.FinishCreateInstance (Handle,
				    class_ref,
				    id_ctor_Ljava_lang_String_,
				    __args);
			} finally {
				// Deleting the local string reference here keeps the constructor from leaking JNI
				// local references, whichever branch returned.
				JNIEnv.DeleteLocalRef (native_msg);
			}
		}

// Metadata.xml XPath constructor reference: path="/api/package[@name='org.spongycastle.cms']/class[@name='CMSException']/constructor[@name='CMSException' and count(parameter)=2 and parameter[1][@type='java.lang.String'] and parameter[2][@type='java.lang.Exception']]"
		[global::Android.Runtime.Register (".ctor", "(Ljava/lang/String;Ljava/lang/Exception;)V", "")]
		public unsafe CMSException (string msg, global::Java.Lang.Exception e) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			if (Handle != IntPtr.Zero)
				return;

			IntPtr native_msg = JNIEnv.NewString (msg);
			try {
				// Two slots: index 0 the message string, index 1 the cause's Java handle, matching
				// the order in the (String, Exception) signature.
				JValue* __args = stackalloc JValue [2];
				__args [0] = new JValue (native_msg);
				__args [1] = new JValue (e);
				if (GetType () != typeof (CMSException)) {
					SetHandle (
						    JNIEnv.StartCreateInstance (GetType (), "(Ljava/lang/String;Ljava/lang/Exception;)V", __args), JniHandleOwnership.TransferLocalRef);
					JNIEnv.FinishCreateInstance (Handle, "(Ljava/lang/String;Ljava/lang/Exception;)V", __args);
					return;
				}

				if (id_ctor_Ljava_lang_String_Ljava_lang_Exception_ == IntPtr.Zero)
					id_ctor_Ljava_lang_String_Ljava_lang_Exception_ = JNIEnv.GetMethodID (class_ref, "<init>", "(Ljava/lang/String;Ljava/lang/Exception;)V");
				SetHandle (
				    JNIEnv.StartCreateInstance (class_ref, id_ctor_Ljava_lang_String_Ljava_lang_Exception_, __args),
					JniHandleOwnership.TransferLocalRef);
				JNIEnv.FinishCreateInstance (Handle,
				    class_ref,
				    id_ctor_Ljava_lang_String_Ljava_lang_Exception_,
				    __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_msg);
			}
		}

	}
}
