/*
 * Wraps the Java class dk/zenbenix/sdk/ZenbeNix so that managed code can call it through JNI, and
 * so that Java can call back into managed subclasses. Each instance member first looks up and
 * caches a static method ID. It then packs its arguments into a stack-allocated JValue array. Next
 * it calls the Java method virtually on Handle, or, for a managed subclass, calls the ZenbeNix
 * version nonvirtually. The static n_ methods go the other way: Java reaches them through the
 * delegates that the Get...Handler methods build, and each one maps the Java object to its managed
 * peer and runs the managed member, which may be an override. Every instance shares the lazily
 * filled class handle, method IDs and delegates, and managed callers get an object from the static
 * Instance property because both constructors are protected.
 */
using System;
using Android.Runtime;

namespace DK.Zenbenix.Sdk
{
	/// <summary>
	/// <para>ZenbeNix is the main class of the ZenbeNix AppSwitch SDK. Here you can set the batch capture mode option and build payment intents.</para>
	/// </summary>
	/// <java-name>
	/// dk/zenbenix/sdk/ZenbeNix
	/// </java-name>
	[global::Android.Runtime.RegisterAttribute ("dk/zenbenix/sdk/ZenbeNix", DoNotGenerateAcw=true)]
	public class ZenbeNix : global::Java.Lang.Object {

		/// <java-name>
		/// ERROR_RESULT_CODE_HMAC_NOT_VALID
		/// </java-name>
		[global::Android.Runtime.Register ("ERROR_RESULT_CODE_HMAC_NOT_VALID")]
		public const int ErrorResultCodeHmacNotValid = (int) 5;
		/// <java-name>
		/// ERROR_RESULT_CODE_INVALID_PARAMETERS
		/// </java-name>
		[global::Android.Runtime.Register ("ERROR_RESULT_CODE_INVALID_PARAMETERS")]
		public const int ErrorResultCodeInvalidParameters = (int) 1;
		/// <java-name>
		/// ERROR_RESULT_CODE_INVALID_SIGNATURE
		/// </java-name>
		[global::Android.Runtime.Register ("ERROR_RESULT_CODE_INVALID_SIGNATURE")]
		public const int ErrorResultCodeInvalidSignature = (int) 9;
		/// <java-name>
		/// ERROR_RESULT_CODE_LIMITS_EXCEEDED
		/// </java-name>
		[global::Android.Runtime.Register ("ERROR_RESULT_CODE_LIMITS_EXCEEDED")]
		public const int ErrorResultCodeLimitsExceeded = (int) 7;
		/// <java-name>
		/// ERROR_RESULT_CODE_MERCHANT_NOT_VALID
		/// </java-name>
		[global::Android.Runtime.Register ("ERROR_RESULT_CODE_MERCHANT_NOT_VALID")]
		public const int ErrorResultCodeMerchantNotValid = (int) 4;
		/// <java-name>
		/// ERROR_RESULT_CODE_MERCHANT_TIMEOUT
		/// </java-name>
		[global::Android.Runtime.Register ("ERROR_RESULT_CODE_MERCHANT_TIMEOUT")]
		public const int ErrorResultCodeMerchantTimeout = (int) 8;
		/// <java-name>
		/// ERROR_RESULT_CODE_MERCHANT_VALIDATION_FAILED
		/// </java-name>
		[global::Android.Runtime.Register ("ERROR_RESULT_CODE_MERCHANT_VALIDATION_FAILED")]
		public const int ErrorResultCodeMerchantValidationFailed = (int) 2;
		/// <java-name>
		/// ERROR_RESULT_CODE_ORDER_ID_ALREADY_USED
		/// </java-name>
		[global::Android.Runtime.Register ("ERROR_RESULT_CODE_ORDER_ID_ALREADY_USED")]
		public const int ErrorResultCodeOrderIdAlreadyUsed = (int) 11;
		/// <java-name>
		/// ERROR_RESULT_CODE_PAYMENT_REJECTED
		/// </java-name>
		[global::Android.Runtime.Register ("ERROR_RESULT_CODE_PAYMENT_REJECTED")]
		public const int ErrorResultCodePaymentRejected = (int) 12;
		/// <java-name>
		/// ERROR_RESULT_CODE_SDK_IS_OUTDATED
		/// </java-name>
		[global::Android.Runtime.Register ("ERROR_RESULT_CODE_SDK_IS_OUTDATED")]
		public const int ErrorResultCodeSdkIsOutdated = (int) 10;
		/// <java-name>
		/// ERROR_RESULT_CODE_TIMEOUT
		/// </java-name>
		[global::Android.Runtime.Register ("ERROR_RESULT_CODE_TIMEOUT")]
		public const int ErrorResultCodeTimeout = (int) 6;
		/// <java-name>
		/// ERROR_RESULT_CODE_UNKNOWN
		/// </java-name>
		[global::Android.Runtime.Register ("ERROR_RESULT_CODE_UNKNOWN")]
		public const int ErrorResultCodeUnknown = (int) 0;
		/// <java-name>
		/// ERROR_RESULT_CODE_UPDATE_APP
		/// </java-name>
		[global::Android.Runtime.Register ("ERROR_RESULT_CODE_UPDATE_APP")]
		public const int ErrorResultCodeUpdateApp = (int) 3;
		/// <summary>
		/// Cached JNI handle of the Java class. It stays IntPtr.Zero until class_ref is first read,
		/// and every lookup in this file then reuses it.
		/// </summary>
		internal static IntPtr java_class_handle;
		/// <summary>
		/// Resolves the Java class on first use and stores it in java_class_handle through the ref
		/// parameter, so later reads return the cached handle. Every method-ID lookup below starts
		/// from this property, including the static ones for getInstance and reset.
		/// </summary>
		internal static IntPtr class_ref {
			get {
				return JNIEnv.FindClass ("dk/zenbenix/sdk/ZenbeNix", ref java_class_handle);
			}
		}

		/// <summary>
		/// ThresholdClass and ThresholdType are what every instance member compares against to tell
		/// a plain ZenbeNix from a managed subclass.
		/// </summary>
		protected override global::System.IntPtr ThresholdClass {
			// Stays the Java ZenbeNix class even on a subclass instance, because the nonvirtual
			// calls below must name that class to reach the ZenbeNix implementation and not a
			// subclass wrapper.
			get { return class_ref; }
		}

		protected override global::System.Type ThresholdType {
			// Fixed to typeof(ZenbeNix) rather than GetType(), so GetType() == ThresholdType is
			// true only for an object whose exact runtime type is ZenbeNix.
			get { return typeof (ZenbeNix); }
		}

		/// <summary>
		/// Used when a Java object already exists and needs a managed wrapper, as with the object
		/// returned by getInstance; transfer says whether this wrapper takes over the passed JNI
		/// reference or leaves it with the caller.
		/// </summary>
		protected ZenbeNix (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		/// <summary>
		/// Method ID of the Java no-argument constructor, looked up on the first plain ZenbeNix
		/// construction; the subclass path never reads it.
		/// </summary>
		static IntPtr id_ctor;
		[global::Android.Runtime.RegisterAttribute (".ctor", "()V", "")]
		unsafe protected ZenbeNix () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A non-zero Handle means this object is already bound to a Java instance, so the
			// constructor returns without allocating a second Java object that nothing would point
			// to.
			if (Handle != IntPtr.Zero)
				return;

			try {
				// A managed subclass needs a Java object of its own wrapper class, not of
				// dk/zenbenix/sdk/ZenbeNix, so that Java calls to overridden methods reach the
				// managed overrides. That is why the instance is built from GetType() and the
				// cached base constructor ID is not used on this path.
				if (GetType () != typeof (ZenbeNix)) {
					// StartCreateInstance allocates the Java object, and SetHandle binds it to
					// this wrapper before any Java constructor runs; TransferLocalRef hands the
					// local reference over, so the wrapper now owns it.
					SetHandle (
							global::Android.Runtime.JNIEnv.StartCreateInstance (GetType (), "()V"),
							JniHandleOwnership.TransferLocalRef);
					// Runs the "()V" constructor on the object already bound above, which finishes
					// the two-step creation.
					global::Android.Runtime.JNIEnv.FinishCreateInstance (Handle, "()V");
					return;
				}

				// The lookup happens only while the field is still zero, which keeps the method-ID
				// search out of every later construction; each id_ field below follows the same
				// pattern.
				if (id_ctor == IntPtr.Zero)
					id_ctor = JNIEnv.GetMethodID (class_ref, "<init>", "()V");
				SetHandle (
						global::Android.Runtime.JNIEnv.StartCreateInstance (class_ref, id_ctor),
						JniHandleOwnership.TransferLocalRef);
				// Same allocate, bind, construct order as the subclass path, but using the cached
				// class handle and constructor ID of ZenbeNix itself.
				JNIEnv.FinishCreateInstance (Handle, class_ref, id_ctor);
			} finally {
			}
		}

		/// <summary>
		/// Holds the delegate through which Java reaches getCaptureType on a managed subclass; the
		/// static field builds it once and keeps it reachable while Java may still call it.
		/// </summary>
		static Delegate cb_getCaptureType;
#pragma warning disable 0169
		/// <summary>
		/// Found by the runtime through the name given in the Register attribute of the CaptureType
		/// getter, not through any direct call. JNINativeWrapper.CreateDelegate wraps
		/// n_GetCaptureType so that a managed exception is handed to Java rather than crossing the
		/// JNI boundary unhandled.
		/// </summary>
		static Delegate GetGetCaptureTypeHandler ()
		{
			// The null check builds the delegate only on the first request. If two threads race
			// here, each builds an equivalent delegate and the last one stored is kept.
			if (cb_getCaptureType == null)
				cb_getCaptureType = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetCaptureType);
			return cb_getCaptureType;
		}

		/// <summary>
		/// Java-to-managed entry for getCaptureType. native__this is mapped to its managed peer
		/// with DoNotTransfer because the reference belongs to the JNI call, and the result goes
		/// back as a new local reference that Java then owns.
		/// </summary>
		static IntPtr n_GetCaptureType (IntPtr jnienv, IntPtr native__this)
		{
			global::DK.Zenbenix.Sdk.ZenbeNix __this = global::Java.Lang.Object.GetObject<global::DK.Zenbenix.Sdk.ZenbeNix> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.CaptureType);
		}
#pragma warning restore 0169

		/// <summary>
		/// Delegate for setCaptureType, cached the same way as cb_getCaptureType.
		/// </summary>
		static Delegate cb_setCaptureType_Ldk_zenbenix_sdk_CaptureType_;
#pragma warning disable 0169
		static Delegate GetSetCaptureType_Ldk_zenbenix_sdk_CaptureType_Handler ()
		{
			if (cb_setCaptureType_Ldk_zenbenix_sdk_CaptureType_ == null)
				cb_setCaptureType_Ldk_zenbenix_sdk_CaptureType_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_SetCaptureType_Ldk_zenbenix_sdk_CaptureType_);
			return cb_setCaptureType_Ldk_zenbenix_sdk_CaptureType_;
		}

		/// <summary>
		/// Maps both the target and the argument to managed objects without taking over their
		/// references, then runs the managed setter, which on a subclass may be an override.
		/// </summary>
		static void n_SetCaptureType_Ldk_zenbenix_sdk_CaptureType_ (IntPtr jnienv, IntPtr native__this, IntPtr native_captureType)
		{
			global::DK.Zenbenix.Sdk.ZenbeNix __this = global::Java.Lang.Object.GetObject<global::DK.Zenbenix.Sdk.ZenbeNix> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::DK.Zenbenix.Sdk.CaptureType captureType = global::Java.Lang.Object.GetObject<global::DK.Zenbenix.Sdk.CaptureType> (native_captureType, JniHandleOwnership.DoNotTransfer);
			__this.CaptureType = captureType;
		}
#pragma warning restore 0169

		/// <summary>
		/// The getter and setter are different Java methods with different signatures, so each
		/// needs its own cached ID.
		/// </summary>
		static IntPtr id_getCaptureType;
		static IntPtr id_setCaptureType_Ldk_zenbenix_sdk_CaptureType_;
		/// <summary>
		/// Bound to getCaptureType and setCaptureType on the Java object. The managed class keeps
		/// no copy of the value, so each read asks Java again and returns the wrapper GetObject
		/// finds or creates for the result.
		/// </summary>
		public unsafe virtual global::DK.Zenbenix.Sdk.CaptureType CaptureType {
			[Register ("getCaptureType", "()Ldk/zenbenix/sdk/CaptureType;", "GetGetCaptureTypeHandler")]
			get {
				// Fills the cached ID against class_ref on the first read; the subclass branch
				// below does its own lookup on ThresholdClass at each call instead.
				if (id_getCaptureType == IntPtr.Zero)
					id_getCaptureType = JNIEnv.GetMethodID (class_ref, "getCaptureType", "()Ldk/zenbenix/sdk/CaptureType;");
				try {

					// Exact type ZenbeNix takes a normal virtual call. A managed subclass instead
					// takes a nonvirtual call to the Java ZenbeNix method. A virtual call would
					// land in the subclass's Java wrapper, which calls back into the managed
					// override, and an override that calls base would then loop forever. The same
					// split is used in every instance member below.
					if (GetType () == ThresholdType)
						return global::Java.Lang.Object.GetObject<global::DK.Zenbenix.Sdk.CaptureType> (JNIEnv.CallObjectMethod  (Handle, id_getCaptureType), JniHandleOwnership.TransferLocalRef);
					else
						return global::Java.Lang.Object.GetObject<global::DK.Zenbenix.Sdk.CaptureType> (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getCaptureType", "()Ldk/zenbenix/sdk/CaptureType;")), JniHandleOwnership.TransferLocalRef);
				} finally {
				}
			}
			[Register ("setCaptureType", "(Ldk/zenbenix/sdk/CaptureType;)V", "GetSetCaptureType_Ldk_zenbenix_sdk_CaptureType_Handler")]
			set {
				// The setter resolves its own ID on its first use, whether or not the getter has
				// ever run.
				if (id_setCaptureType_Ldk_zenbenix_sdk_CaptureType_ == IntPtr.Zero)
					id_setCaptureType_Ldk_zenbenix_sdk_CaptureType_ = JNIEnv.GetMethodID (class_ref, "setCaptureType", "(Ldk/zenbenix/sdk/CaptureType;)V");
				try {
					// One JValue slot for the single argument. stackalloc places it on the stack
					// for just this call, which is why the accessor is marked unsafe.
					JValue* __args = stackalloc JValue [1];
					// The JValue stores only the Java handle of value, so nothing in __args keeps
					// the managed wrapper itself reachable.
					__args [0] = new JValue (value);
					if (GetType () == ThresholdType)
						JNIEnv.CallVoidMethod  (Handle, id_setCaptureType_Ldk_zenbenix_sdk_CaptureType_, __args);
					else
						JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setCaptureType", "(Ldk/zenbenix/sdk/CaptureType;)V"), __args);
				} finally {
				// Keeps value reachable until the JNI call has returned. Without this, the
				// collector could reclaim the wrapper, and with it the Java reference whose handle
				// was copied into __args, while Java is still using it.
				GC.KeepAlive (value);
				}
			}
		}

		/// <summary>
		/// Delegate for Java calls to hasActivePayment on a managed subclass.
		/// </summary>
		static Delegate cb_hasActivePayment;
#pragma warning disable 0169
		static Delegate GetHasActivePaymentHandler ()
		{
			if (cb_hasActivePayment == null)
				cb_hasActivePayment = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, bool>) n_HasActivePayment);
			return cb_hasActivePayment;
		}

		/// <summary>
		/// Returns the managed property value as a JNI boolean; bool is a primitive, so no
		/// reference is created or released.
		/// </summary>
		static bool n_HasActivePayment (IntPtr jnienv, IntPtr native__this)
		{
			global::DK.Zenbenix.Sdk.ZenbeNix __this = global::Java.Lang.Object.GetObject<global::DK.Zenbenix.Sdk.ZenbeNix> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.HasActivePayment;
		}
#pragma warning restore 0169

		static IntPtr id_hasActivePayment;
		/// <summary>
		/// Only a getter is bound, so a subclass can override the value but managed callers cannot
		/// assign it.
		/// </summary>
		public virtual unsafe bool HasActivePayment {
			[Register ("hasActivePayment", "()Z", "GetHasActivePaymentHandler")]
			get {
				if (id_hasActivePayment == IntPtr.Zero)
					id_hasActivePayment = JNIEnv.GetMethodID (class_ref, "hasActivePayment", "()Z");
				try {

					if (GetType () == ThresholdType)
						return JNIEnv.CallBooleanMethod  (Handle, id_hasActivePayment);
					else
						return JNIEnv.CallNonvirtualBooleanMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "hasActivePayment", "()Z"));
				} finally {
				}
			}
		}

		/// <summary>
		/// Static method ID for getInstance, found with GetStaticMethodID because the Java method
		/// is static.
		/// </summary>
		static IntPtr id_getInstance;
		/// <summary>
		/// Being static, this property has no subclass split and no handler, so it always calls
		/// getInstance on class_ref.
		/// </summary>
		public unsafe static global::DK.Zenbenix.Sdk.ZenbeNix Instance {
			[Register ("getInstance", "()Ldk/zenbenix/sdk/ZenbeNix;", "")]
			get {
				if (id_getInstance == IntPtr.Zero)
					id_getInstance = JNIEnv.GetStaticMethodID (class_ref, "getInstance", "()Ldk/zenbenix/sdk/ZenbeNix;");
				try {
					// TransferLocalRef lets GetObject take over the local reference Java returned
					// and give back a managed ZenbeNix for it.
					return global::Java.Lang.Object.GetObject<global::DK.Zenbenix.Sdk.ZenbeNix> (JNIEnv.CallStaticObjectMethod  (class_ref, id_getInstance), JniHandleOwnership.TransferLocalRef);
				} finally {
				}
			}
		}

		/// <summary>
		/// Delegate for Java calls to getPackageName on a managed subclass.
		/// </summary>
		static Delegate cb_getPackageName;
#pragma warning disable 0169
		static Delegate GetGetPackageNameHandler ()
		{
			if (cb_getPackageName == null)
				cb_getPackageName = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetPackageName);
			return cb_getPackageName;
		}

		/// <summary>
		/// JNIEnv.NewString builds a Java string from the managed value and returns it as a new
		/// local reference, which Java takes over.
		/// </summary>
		static IntPtr n_GetPackageName (IntPtr jnienv, IntPtr native__this)
		{
			global::DK.Zenbenix.Sdk.ZenbeNix __this = global::Java.Lang.Object.GetObject<global::DK.Zenbenix.Sdk.ZenbeNix> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.NewString (__this.PackageName);
		}
#pragma warning restore 0169

		static Delegate cb_setPackageName_Ljava_lang_String_;
#pragma warning disable 0169
		static Delegate GetSetPackageName_Ljava_lang_String_Handler ()
		{
			if (cb_setPackageName_Ljava_lang_String_ == null)
				cb_setPackageName_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_SetPackageName_Ljava_lang_String_);
			return cb_setPackageName_Ljava_lang_String_;
		}

		/// <summary>
		/// GetString copies the Java text into a managed string without releasing
		/// native_packageName, which still belongs to the JNI call.
		/// </summary>
		static void n_SetPackageName_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_packageName)
		{
			global::DK.Zenbenix.Sdk.ZenbeNix __this = global::Java.Lang.Object.GetObject<global::DK.Zenbenix.Sdk.ZenbeNix> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string packageName = JNIEnv.GetString (native_packageName, JniHandleOwnership.DoNotTransfer);
			__this.PackageName = packageName;
		}
#pragma warning restore 0169

		static IntPtr id_getPackageName;
		static IntPtr id_setPackageName_Ljava_lang_String_;
		/// <summary>
		/// Each access crosses JNI with a string copy: the getter turns the Java result into a new
		/// managed string, and the setter builds a Java string that lives only for the call.
		/// </summary>
		public unsafe virtual string PackageName {
			[Register ("getPackageName", "()Ljava/lang/String;", "GetGetPackageNameHandler")]
			get {
				if (id_getPackageName == IntPtr.Zero)
					id_getPackageName = JNIEnv.GetMethodID (class_ref, "getPackageName", "()Ljava/lang/String;");
				try {

					// Both branches pass the returned reference to GetString with
					// TransferLocalRef, which copies the text and releases the local reference in
					// one step.
					if (GetType () == ThresholdType)
						return JNIEnv.GetString (JNIEnv.CallObjectMethod  (Handle, id_getPackageName), JniHandleOwnership.TransferLocalRef);
					else
						return JNIEnv.GetString (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getPackageName", "()Ljava/lang/String;")), JniHandleOwnership.TransferLocalRef);
				} finally {
				}
			}
			[Register ("setPackageName", "(Ljava/lang/String;)V", "GetSetPackageName_Ljava_lang_String_Handler")]
			set {
				if (id_setPackageName_Ljava_lang_String_ == IntPtr.Zero)
					id_setPackageName_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "setPackageName", "(Ljava/lang/String;)V");
				// Created before the try so the finally can always delete it; this method owns the
				// local reference.
				IntPtr native_packageName = JNIEnv.NewString (value);
				try {
					JValue* __args = stackalloc JValue [1];
					__args [0] = new JValue (native_packageName);
					if (GetType () == ThresholdType)
						JNIEnv.CallVoidMethod  (Handle, id_setPackageName_Ljava_lang_String_, __args);
					else
						JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setPackageName", "(Ljava/lang/String;)V"), __args);
				} finally {
					// Releases the Java string right after the call, so repeated assignments do
					// not pile up local references in the current JNI frame.
					JNIEnv.DeleteLocalRef (native_packageName);
				}
			}
		}

		/// <summary>
		/// Delegate for Java calls to getSDKVersion on a managed subclass.
		/// </summary>
		static Delegate cb_getSDKVersion;
#pragma warning disable 0169
		static Delegate GetGetSDKVersionHandler ()
		{
			if (cb_getSDKVersion == null)
				cb_getSDKVersion = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_GetSDKVersion);
			return cb_getSDKVersion;
		}

		/// <summary>
		/// Converts the managed string into a new Java string for the caller.
		/// </summary>
		static IntPtr n_GetSDKVersion (IntPtr jnienv, IntPtr native__this)
		{
			global::DK.Zenbenix.Sdk.ZenbeNix __this = global::Java.Lang.Object.GetObject<global::DK.Zenbenix.Sdk.ZenbeNix> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return JNIEnv.NewString (__this.SDKVersion);
		}
#pragma warning restore 0169

		static IntPtr id_getSDKVersion;
		/// <summary>
		/// Only a getter is bound. The value is fetched from Java on every access and copied into a
		/// managed string.
		/// </summary>
		public virtual unsafe string SDKVersion {
			[Register ("getSDKVersion", "()Ljava/lang/String;", "GetGetSDKVersionHandler")]
			get {
				if (id_getSDKVersion == IntPtr.Zero)
					id_getSDKVersion = JNIEnv.GetMethodID (class_ref, "getSDKVersion", "()Ljava/lang/String;");
				try {

					if (GetType () == ThresholdType)
						return JNIEnv.GetString (JNIEnv.CallObjectMethod  (Handle, id_getSDKVersion), JniHandleOwnership.TransferLocalRef);
					else
						return JNIEnv.GetString (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getSDKVersion", "()Ljava/lang/String;")), JniHandleOwnership.TransferLocalRef);
				} finally {
				}
			}
		}

		/// <summary>
		/// Delegate for getSDKVersionCode calls from Java.
		/// </summary>
		static Delegate cb_getSDKVersionCode;
#pragma warning disable 0169
		static Delegate GetGetSDKVersionCodeHandler ()
		{
			if (cb_getSDKVersionCode == null)
				cb_getSDKVersionCode = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int>) n_GetSDKVersionCode);
			return cb_getSDKVersionCode;
		}

		/// <summary>
		/// An int crosses JNI as a plain value, so unlike the string callbacks, nothing is created
		/// or freed here.
		/// </summary>
		static int n_GetSDKVersionCode (IntPtr jnienv, IntPtr native__this)
		{
			global::DK.Zenbenix.Sdk.ZenbeNix __this = global::Java.Lang.Object.GetObject<global::DK.Zenbenix.Sdk.ZenbeNix> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.SDKVersionCode;
		}
#pragma warning restore 0169

		static IntPtr id_getSDKVersionCode;
		/// <summary>
		/// Int read straight from getSDKVersionCode on each access, with no managed cache.
		/// </summary>
		public virtual unsafe int SDKVersionCode {
			[Register ("getSDKVersionCode", "()I", "GetGetSDKVersionCodeHandler")]
			get {
				if (id_getSDKVersionCode == IntPtr.Zero)
					id_getSDKVersionCode = JNIEnv.GetMethodID (class_ref, "getSDKVersionCode", "()I");
				try {

					if (GetType () == ThresholdType)
						return JNIEnv.CallIntMethod  (Handle, id_getSDKVersionCode);
					else
						return JNIEnv.CallNonvirtualIntMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getSDKVersionCode", "()I"));
				} finally {
				}
			}
		}

		/// <summary>
		/// Delegate for getSignatureVersion calls from Java.
		/// </summary>
		static Delegate cb_getSignatureVersion;
#pragma warning disable 0169
		static Delegate GetGetSignatureVersionHandler ()
		{
			if (cb_getSignatureVersion == null)
				cb_getSignatureVersion = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int>) n_GetSignatureVersion);
			return cb_getSignatureVersion;
		}

		static int n_GetSignatureVersion (IntPtr jnienv, IntPtr native__this)
		{
			global::DK.Zenbenix.Sdk.ZenbeNix __this = global::Java.Lang.Object.GetObject<global::DK.Zenbenix.Sdk.ZenbeNix> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.SignatureVersion;
		}
#pragma warning restore 0169

		static IntPtr id_getSignatureVersion;
		/// <summary>
		/// Same shape as SDKVersionCode but bound to getSignatureVersion; there is no setter.
		/// </summary>
		public virtual unsafe int SignatureVersion {
			[Register ("getSignatureVersion", "()I", "GetGetSignatureVersionHandler")]
			get {
				if (id_getSignatureVersion == IntPtr.Zero)
					id_getSignatureVersion = JNIEnv.GetMethodID (class_ref, "getSignatureVersion", "()I");
				try {

					if (GetType () == ThresholdType)
						return JNIEnv.CallIntMethod  (Handle, id_getSignatureVersion);
					else
						return JNIEnv.CallNonvirtualIntMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getSignatureVersion", "()I"));
				} finally {
				}
			}
		}

		/// <summary>
		/// Delegate for Java calls to getTimeoutSeconds on a managed subclass.
		/// </summary>
		static Delegate cb_getTimeoutSeconds;
#pragma warning disable 0169
		static Delegate GetGetTimeoutSecondsHandler ()
		{
			if (cb_getTimeoutSeconds == null)
				cb_getTimeoutSeconds = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int>) n_GetTimeoutSeconds);
			return cb_getTimeoutSeconds;
		}

		static int n_GetTimeoutSeconds (IntPtr jnienv, IntPtr native__this)
		{
			global::DK.Zenbenix.Sdk.ZenbeNix __this = global::Java.Lang.Object.GetObject<global::DK.Zenbenix.Sdk.ZenbeNix> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			return __this.TimeoutSeconds;
		}
#pragma warning restore 0169

		/// <summary>
		/// Delegate for setTimeoutSeconds; its Action signature carries the raw int as the third
		/// parameter.
		/// </summary>
		static Delegate cb_setTimeoutSeconds_I;
#pragma warning disable 0169
		static Delegate GetSetTimeoutSeconds_IHandler ()
		{
			if (cb_setTimeoutSeconds_I == null)
				cb_setTimeoutSeconds_I = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, int>) n_SetTimeoutSeconds_I);
			return cb_setTimeoutSeconds_I;
		}

		/// <summary>
		/// The int argument arrives as is, so only the target object needs mapping before the
		/// managed setter runs.
		/// </summary>
		static void n_SetTimeoutSeconds_I (IntPtr jnienv, IntPtr native__this, int timeoutSeconds)
		{
			global::DK.Zenbenix.Sdk.ZenbeNix __this = global::Java.Lang.Object.GetObject<global::DK.Zenbenix.Sdk.ZenbeNix> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			__this.TimeoutSeconds = timeoutSeconds;
		}
#pragma warning restore 0169

		static IntPtr id_getTimeoutSeconds;
		static IntPtr id_setTimeoutSeconds_I;
		/// <summary>
		/// Int bound to a Java getter and setter pair. The wrapper passes values through unchanged
		/// and does no range check of its own, so a value such as 0 or -1 reaches Java as given.
		/// </summary>
		public unsafe virtual int TimeoutSeconds {
			[Register ("getTimeoutSeconds", "()I", "GetGetTimeoutSecondsHandler")]
			get {
				if (id_getTimeoutSeconds == IntPtr.Zero)
					id_getTimeoutSeconds = JNIEnv.GetMethodID (class_ref, "getTimeoutSeconds", "()I");
				try {

					if (GetType () == ThresholdType)
						return JNIEnv.CallIntMethod  (Handle, id_getTimeoutSeconds);
					else
						return JNIEnv.CallNonvirtualIntMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "getTimeoutSeconds", "()I"));
				} finally {
				}
			}
			[Register ("setTimeoutSeconds", "(I)V", "GetSetTimeoutSeconds_IHandler")]
			set {
				if (id_setTimeoutSeconds_I == IntPtr.Zero)
					id_setTimeoutSeconds_I = JNIEnv.GetMethodID (class_ref, "setTimeoutSeconds", "(I)V");
				try {
					JValue* __args = stackalloc JValue [1];
					// The int goes directly into the JValue; with no managed reference involved,
					// this setter has no GC.KeepAlive.
					__args [0] = new JValue (value);
					if (GetType () == ThresholdType)
						JNIEnv.CallVoidMethod  (Handle, id_setTimeoutSeconds_I, __args);
					else
						JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "setTimeoutSeconds", "(I)V"), __args);
				} finally {
				}
			}
		}

		/// <summary>
		/// Delegate for createDownloadZenbeNixIntent calls from Java.
		/// </summary>
		static Delegate cb_createDownloadZenbeNixIntent_Landroid_content_Context_;
#pragma warning disable 0169
		static Delegate GetCreateDownloadZenbeNixIntent_Landroid_content_Context_Handler ()
		{
			if (cb_createDownloadZenbeNixIntent_Landroid_content_Context_ == null)
				cb_createDownloadZenbeNixIntent_Landroid_content_Context_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr>) n_CreateDownloadZenbeNixIntent_Landroid_content_Context_);
			return cb_createDownloadZenbeNixIntent_Landroid_content_Context_;
		}

		/// <summary>
		/// Maps the Context to its wrapper, runs the managed method, and ToLocalJniHandle returns
		/// the resulting Intent as a new local reference.
		/// </summary>
		static IntPtr n_CreateDownloadZenbeNixIntent_Landroid_content_Context_ (IntPtr jnienv, IntPtr native__this, IntPtr native_context)
		{
			global::DK.Zenbenix.Sdk.ZenbeNix __this = global::Java.Lang.Object.GetObject<global::DK.Zenbenix.Sdk.ZenbeNix> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Android.Content.Context context = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_context, JniHandleOwnership.DoNotTransfer);
			IntPtr __ret = JNIEnv.ToLocalJniHandle (__this.CreateDownloadZenbeNixIntent (context));
			return __ret;
		}
#pragma warning restore 0169

		static IntPtr id_createDownloadZenbeNixIntent_Landroid_content_Context_;
		/// <summary>
		/// Passes the Context to Java and wraps the Intent that comes back; GetObject with
		/// TransferLocalRef takes over the local reference Java returned.
		/// </summary>
		[Register ("createDownloadZenbeNixIntent", "(Landroid/content/Context;)Landroid/content/Intent;", "GetCreateDownloadZenbeNixIntent_Landroid_content_Context_Handler")]
		public unsafe virtual global::Android.Content.Intent CreateDownloadZenbeNixIntent (global::Android.Content.Context context)
		{
			if (id_createDownloadZenbeNixIntent_Landroid_content_Context_ == IntPtr.Zero)
				id_createDownloadZenbeNixIntent_Landroid_content_Context_ = JNIEnv.GetMethodID (class_ref, "createDownloadZenbeNixIntent", "(Landroid/content/Context;)Landroid/content/Intent;");
			try {
				// One slot, holding only the Context handle.
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (context);
				if (GetType () == ThresholdType)
					return global::Java.Lang.Object.GetObject<global::Android.Content.Intent> (JNIEnv.CallObjectMethod  (Handle, id_createDownloadZenbeNixIntent_Landroid_content_Context_, __args), JniHandleOwnership.TransferLocalRef);
				else
					return global::Java.Lang.Object.GetObject<global::Android.Content.Intent> (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "createDownloadZenbeNixIntent", "(Landroid/content/Context;)Landroid/content/Intent;"), __args), JniHandleOwnership.TransferLocalRef);
			} finally {
				// Keeps context reachable until Java has returned, because __args carries only its
				// handle.
				GC.KeepAlive (context);
			}
		}

		/// <summary>
		/// Delegate for createPaymentIntent calls from Java on a managed subclass.
		/// </summary>
		static Delegate cb_createPaymentIntent_Ldk_zenbenix_sdk_model_Payment_;
#pragma warning disable 0169
		static Delegate GetCreatePaymentIntent_Ldk_zenbenix_sdk_model_Payment_Handler ()
		{
			if (cb_createPaymentIntent_Ldk_zenbenix_sdk_model_Payment_ == null)
				cb_createPaymentIntent_Ldk_zenbenix_sdk_model_Payment_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr>) n_CreatePaymentIntent_Ldk_zenbenix_sdk_model_Payment_);
			return cb_createPaymentIntent_Ldk_zenbenix_sdk_model_Payment_;
		}

		/// <summary>
		/// Maps the Payment argument to its managed wrapper and returns the managed Intent to Java
		/// as a new local reference.
		/// </summary>
		static IntPtr n_CreatePaymentIntent_Ldk_zenbenix_sdk_model_Payment_ (IntPtr jnienv, IntPtr native__this, IntPtr native_payment)
		{
			global::DK.Zenbenix.Sdk.ZenbeNix __this = global::Java.Lang.Object.GetObject<global::DK.Zenbenix.Sdk.ZenbeNix> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::DK.Zenbenix.Sdk.Model.Payment payment = global::Java.Lang.Object.GetObject<global::DK.Zenbenix.Sdk.Model.Payment> (native_payment, JniHandleOwnership.DoNotTransfer);
			IntPtr __ret = JNIEnv.ToLocalJniHandle (__this.CreatePaymentIntent (payment));
			return __ret;
		}
#pragma warning restore 0169

		static IntPtr id_createPaymentIntent_Ldk_zenbenix_sdk_model_Payment_;
		/// <summary>
		/// Hands the Payment to Java and wraps the Intent it returns; payment is kept alive in the
		/// finally because __args holds only its handle.
		/// </summary>
		[Register ("createPaymentIntent", "(Ldk/zenbenix/sdk/model/Payment;)Landroid/content/Intent;", "GetCreatePaymentIntent_Ldk_zenbenix_sdk_model_Payment_Handler")]
		public unsafe virtual global::Android.Content.Intent CreatePaymentIntent (global::DK.Zenbenix.Sdk.Model.Payment payment)
		{
			if (id_createPaymentIntent_Ldk_zenbenix_sdk_model_Payment_ == IntPtr.Zero)
				id_createPaymentIntent_Ldk_zenbenix_sdk_model_Payment_ = JNIEnv.GetMethodID (class_ref, "createPaymentIntent", "(Ldk/zenbenix/sdk/model/Payment;)Landroid/content/Intent;");
			try {
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (payment);
				if (GetType () == ThresholdType)
					return global::Java.Lang.Object.GetObject<global::Android.Content.Intent> (JNIEnv.CallObjectMethod  (Handle, id_createPaymentIntent_Ldk_zenbenix_sdk_model_Payment_, __args), JniHandleOwnership.TransferLocalRef);
				else
					return global::Java.Lang.Object.GetObject<global::Android.Content.Intent> (JNIEnv.CallNonvirtualObjectMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "createPaymentIntent", "(Ldk/zenbenix/sdk/model/Payment;)Landroid/content/Intent;"), __args), JniHandleOwnership.TransferLocalRef);
			} finally {
				GC.KeepAlive (payment);
			}
		}

		/// <summary>
		/// Delegate for handleResult calls from Java.
		/// </summary>
		static Delegate cb_handleResult_ILandroid_content_Intent_Ldk_zenbenix_sdk_ResultCallback_;
#pragma warning disable 0169
		static Delegate GetHandleResult_ILandroid_content_Intent_Ldk_zenbenix_sdk_ResultCallback_Handler ()
		{
			if (cb_handleResult_ILandroid_content_Intent_Ldk_zenbenix_sdk_ResultCallback_ == null)
				cb_handleResult_ILandroid_content_Intent_Ldk_zenbenix_sdk_ResultCallback_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, int, IntPtr, IntPtr>) n_HandleResult_ILandroid_content_Intent_Ldk_zenbenix_sdk_ResultCallback_);
			return cb_handleResult_ILandroid_content_Intent_Ldk_zenbenix_sdk_ResultCallback_;
		}

		/// <summary>
		/// The callback is fetched as the IResultCallback interface, so GetObject returns a managed
		/// object implementing it for the Java reference; resultCode needs no mapping.
		/// </summary>
		static void n_HandleResult_ILandroid_content_Intent_Ldk_zenbenix_sdk_ResultCallback_ (IntPtr jnienv, IntPtr native__this, int resultCode, IntPtr native_data, IntPtr native__callback)
		{
			global::DK.Zenbenix.Sdk.ZenbeNix __this = global::Java.Lang.Object.GetObject<global::DK.Zenbenix.Sdk.ZenbeNix> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Android.Content.Intent data = global::Java.Lang.Object.GetObject<global::Android.Content.Intent> (native_data, JniHandleOwnership.DoNotTransfer);
			global::DK.Zenbenix.Sdk.IResultCallback _callback = global::Java.Lang.Object.GetObject<global::DK.Zenbenix.Sdk.IResultCallback> (native__callback, JniHandleOwnership.DoNotTransfer);
			__this.HandleResult (resultCode, data, _callback);
		}
#pragma warning restore 0169

		static IntPtr id_handleResult_ILandroid_content_Intent_Ldk_zenbenix_sdk_ResultCallback_;
		/// <summary>
		/// Takes the int result code, the Intent and the ResultCallback in the order of the Java
		/// signature. Only the two references need GC.KeepAlive afterwards.
		/// </summary>
		[Register ("handleResult", "(ILandroid/content/Intent;Ldk/zenbenix/sdk/ResultCallback;)V", "GetHandleResult_ILandroid_content_Intent_Ldk_zenbenix_sdk_ResultCallback_Handler")]
		public unsafe virtual void HandleResult (int resultCode, global::Android.Content.Intent data, global::DK.Zenbenix.Sdk.IResultCallback callback)
		{
			// Resolved on first call. The field name spells out the Java signature, matching the
			// Register attribute above.
			if (id_handleResult_ILandroid_content_Intent_Ldk_zenbenix_sdk_ResultCallback_ == IntPtr.Zero)
				id_handleResult_ILandroid_content_Intent_Ldk_zenbenix_sdk_ResultCallback_ = JNIEnv.GetMethodID (class_ref, "handleResult", "(ILandroid/content/Intent;Ldk/zenbenix/sdk/ResultCallback;)V");
			try {
				// Slot order must match
				// "(ILandroid/content/Intent;Ldk/zenbenix/sdk/ResultCallback;)V"; swapping slots
				// would hand Java values of the wrong type.
				JValue* __args = stackalloc JValue [3];
				__args [0] = new JValue (resultCode);
				__args [1] = new JValue (data);
				__args [2] = new JValue (callback);
				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod  (Handle, id_handleResult_ILandroid_content_Intent_Ldk_zenbenix_sdk_ResultCallback_, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "handleResult", "(ILandroid/content/Intent;Ldk/zenbenix/sdk/ResultCallback;)V"), __args);
			} finally {
				GC.KeepAlive (data);
				GC.KeepAlive (callback);
			}
		}

		/// <summary>
		/// Delegate for the one-argument init overload.
		/// </summary>
		static Delegate cb_init_Ljava_lang_String_;
#pragma warning disable 0169
		static Delegate GetInit_Ljava_lang_String_Handler ()
		{
			if (cb_init_Ljava_lang_String_ == null)
				cb_init_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_Init_Ljava_lang_String_);
			return cb_init_Ljava_lang_String_;
		}

		/// <summary>
		/// Copies merchantId into a managed string; the Java reference stays with the JNI call.
		/// </summary>
		static void n_Init_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_merchantId)
		{
			global::DK.Zenbenix.Sdk.ZenbeNix __this = global::Java.Lang.Object.GetObject<global::DK.Zenbenix.Sdk.ZenbeNix> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string merchantId = JNIEnv.GetString (native_merchantId, JniHandleOwnership.DoNotTransfer);
			__this.Init (merchantId);
		}
#pragma warning restore 0169

		static IntPtr id_init_Ljava_lang_String_;
		/// <summary>
		/// ID for init(String, byte[]), used by the byte-array overload further down.
		/// </summary>
		static IntPtr id_init_Ljava_lang_String_arrayB;
		/// <summary>
		/// The four Java init overloads share one name and differ only in signature, so each has
		/// its own method ID, handler and delegate.
		/// </summary>
		[Register ("init", "(Ljava/lang/String;)V", "GetInit_Ljava_lang_String_Handler")]
		public unsafe virtual void Init (string merchantId)
		{
			if (id_init_Ljava_lang_String_ == IntPtr.Zero)
				id_init_Ljava_lang_String_ = JNIEnv.GetMethodID (class_ref, "init", "(Ljava/lang/String;)V");
			// Created outside the try so it exists when the finally deletes it, whether the call
			// returns or throws.
			IntPtr native_merchantId = JNIEnv.NewString (merchantId);
			try {
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (native_merchantId);
				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod  (Handle, id_init_Ljava_lang_String_, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "init", "(Ljava/lang/String;)V"), __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_merchantId);
			}
		}

		/// <summary>
		/// Delegate for init(String, byte[]).
		/// </summary>
		static Delegate cb_init_Ljava_lang_String_arrayB;
#pragma warning disable 0169
		static Delegate GetInit_Ljava_lang_String_arrayBHandler ()
		{
			if (cb_init_Ljava_lang_String_arrayB == null)
				cb_init_Ljava_lang_String_arrayB = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr>) n_Init_Ljava_lang_String_arrayB);
			return cb_init_Ljava_lang_String_arrayB;
		}

		/// <summary>
		/// GetArray copies the Java byte array into a new managed array before the managed Init
		/// runs.
		/// </summary>
		static void n_Init_Ljava_lang_String_arrayB (IntPtr jnienv, IntPtr native__this, IntPtr native_merchantId, IntPtr native_hmacKey)
		{
			global::DK.Zenbenix.Sdk.ZenbeNix __this = global::Java.Lang.Object.GetObject<global::DK.Zenbenix.Sdk.ZenbeNix> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string merchantId = JNIEnv.GetString (native_merchantId, JniHandleOwnership.DoNotTransfer);
			byte[] hmacKey = (byte[]) JNIEnv.GetArray (native_hmacKey, JniHandleOwnership.DoNotTransfer, typeof (byte));
			__this.Init (merchantId, hmacKey);
			// Copies the managed array back into the Java array afterwards, so a change that a
			// managed override makes to the key bytes is seen by the Java caller; this step is
			// skipped when hmacKey is null.
			if (hmacKey != null)
				JNIEnv.CopyArray (hmacKey, native_hmacKey);
		}
#pragma warning restore 0169

		/// <summary>
		/// ID for init(String, byte[], Country), read by the three-argument overload below.
		/// </summary>
		static IntPtr id_init_Ljava_lang_String_arrayBLdk_zenbenix_sdk_Country_;
		/// <summary>
		/// Copies both arguments into new Java objects for the call: a Java string for merchantId
		/// and a Java byte array for hmacKey.
		/// </summary>
		[Register ("init", "(Ljava/lang/String;[B)V", "GetInit_Ljava_lang_String_arrayBHandler")]
		public unsafe virtual void Init (string merchantId, byte[] hmacKey)
		{
			if (id_init_Ljava_lang_String_arrayB == IntPtr.Zero)
				id_init_Ljava_lang_String_arrayB = JNIEnv.GetMethodID (class_ref, "init", "(Ljava/lang/String;[B)V");
			IntPtr native_merchantId = JNIEnv.NewString (merchantId);
			// NewArray makes a Java copy of the key, so Java works on that copy and not on the
			// managed array itself.
			IntPtr native_hmacKey = JNIEnv.NewArray (hmacKey);
			try {
				JValue* __args = stackalloc JValue [2];
				__args [0] = new JValue (native_merchantId);
				__args [1] = new JValue (native_hmacKey);
				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod  (Handle, id_init_Ljava_lang_String_arrayB, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "init", "(Ljava/lang/String;[B)V"), __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_merchantId);
				// The copy-back and the delete run only for a non-null hmacKey, in that order,
				// because the Java array must still exist while it is read back.
				if (hmacKey != null) {
					// Copies the Java array back into hmacKey after the call, so any bytes Java
					// changed also appear in the caller's array.
					JNIEnv.CopyArray (native_hmacKey, hmacKey);
					JNIEnv.DeleteLocalRef (native_hmacKey);
				}
				GC.KeepAlive (hmacKey);
			}
		}

		/// <summary>
		/// Delegate for init(String, byte[], Country).
		/// </summary>
		static Delegate cb_init_Ljava_lang_String_arrayBLdk_zenbenix_sdk_Country_;
#pragma warning disable 0169
		static Delegate GetInit_Ljava_lang_String_arrayBLdk_zenbenix_sdk_Country_Handler ()
		{
			if (cb_init_Ljava_lang_String_arrayBLdk_zenbenix_sdk_Country_ == null)
				cb_init_Ljava_lang_String_arrayBLdk_zenbenix_sdk_Country_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr, IntPtr>) n_Init_Ljava_lang_String_arrayBLdk_zenbenix_sdk_Country_);
			return cb_init_Ljava_lang_String_arrayBLdk_zenbenix_sdk_Country_;
		}

		/// <summary>
		/// Same array round trip as the two-argument handler, plus the Country argument mapped to
		/// its managed wrapper.
		/// </summary>
		static void n_Init_Ljava_lang_String_arrayBLdk_zenbenix_sdk_Country_ (IntPtr jnienv, IntPtr native__this, IntPtr native_merchantId, IntPtr native_hmacKey, IntPtr native_country)
		{
			global::DK.Zenbenix.Sdk.ZenbeNix __this = global::Java.Lang.Object.GetObject<global::DK.Zenbenix.Sdk.ZenbeNix> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string merchantId = JNIEnv.GetString (native_merchantId, JniHandleOwnership.DoNotTransfer);
			byte[] hmacKey = (byte[]) JNIEnv.GetArray (native_hmacKey, JniHandleOwnership.DoNotTransfer, typeof (byte));
			global::DK.Zenbenix.Sdk.Country country = global::Java.Lang.Object.GetObject<global::DK.Zenbenix.Sdk.Country> (native_country, JniHandleOwnership.DoNotTransfer);
			__this.Init (merchantId, hmacKey, country);
			if (hmacKey != null)
				JNIEnv.CopyArray (hmacKey, native_hmacKey);
		}
#pragma warning restore 0169

		/// <summary>
		/// Same string and array handling as init(String, byte[]), with country passed as a handle
		/// in the third slot.
		/// </summary>
		[Register ("init", "(Ljava/lang/String;[BLdk/zenbenix/sdk/Country;)V", "GetInit_Ljava_lang_String_arrayBLdk_zenbenix_sdk_Country_Handler")]
		public unsafe virtual void Init (string merchantId, byte[] hmacKey, global::DK.Zenbenix.Sdk.Country country)
		{
			if (id_init_Ljava_lang_String_arrayBLdk_zenbenix_sdk_Country_ == IntPtr.Zero)
				id_init_Ljava_lang_String_arrayBLdk_zenbenix_sdk_Country_ = JNIEnv.GetMethodID (class_ref, "init", "(Ljava/lang/String;[BLdk/zenbenix/sdk/Country;)V");
			IntPtr native_merchantId = JNIEnv.NewString (merchantId);
			IntPtr native_hmacKey = JNIEnv.NewArray (hmacKey);
			try {
				JValue* __args = stackalloc JValue [3];
				__args [0] = new JValue (native_merchantId);
				__args [1] = new JValue (native_hmacKey);
				__args [2] = new JValue (country);
				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod  (Handle, id_init_Ljava_lang_String_arrayBLdk_zenbenix_sdk_Country_, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "init", "(Ljava/lang/String;[BLdk/zenbenix/sdk/Country;)V"), __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_merchantId);
				if (hmacKey != null) {
					JNIEnv.CopyArray (native_hmacKey, hmacKey);
					JNIEnv.DeleteLocalRef (native_hmacKey);
				}
				GC.KeepAlive (hmacKey);
				// country travels only as a handle in __args, so it is kept reachable until the
				// call has returned.
				GC.KeepAlive (country);
			}
		}

		/// <summary>
		/// Delegate for init(String, Country).
		/// </summary>
		static Delegate cb_init_Ljava_lang_String_Ldk_zenbenix_sdk_Country_;
#pragma warning disable 0169
		static Delegate GetInit_Ljava_lang_String_Ldk_zenbenix_sdk_Country_Handler ()
		{
			if (cb_init_Ljava_lang_String_Ldk_zenbenix_sdk_Country_ == null)
				cb_init_Ljava_lang_String_Ldk_zenbenix_sdk_Country_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr, IntPtr>) n_Init_Ljava_lang_String_Ldk_zenbenix_sdk_Country_);
			return cb_init_Ljava_lang_String_Ldk_zenbenix_sdk_Country_;
		}

		static void n_Init_Ljava_lang_String_Ldk_zenbenix_sdk_Country_ (IntPtr jnienv, IntPtr native__this, IntPtr native_merchantId, IntPtr native_country)
		{
			global::DK.Zenbenix.Sdk.ZenbeNix __this = global::Java.Lang.Object.GetObject<global::DK.Zenbenix.Sdk.ZenbeNix> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			string merchantId = JNIEnv.GetString (native_merchantId, JniHandleOwnership.DoNotTransfer);
			global::DK.Zenbenix.Sdk.Country country = global::Java.Lang.Object.GetObject<global::DK.Zenbenix.Sdk.Country> (native_country, JniHandleOwnership.DoNotTransfer);
			__this.Init (merchantId, country);
		}
#pragma warning restore 0169

		static IntPtr id_init_Ljava_lang_String_Ldk_zenbenix_sdk_Country_;
		/// <summary>
		/// Merchant ID plus Country and no key, so only the string needs a temporary Java copy that
		/// the finally deletes.
		/// </summary>
		[Register ("init", "(Ljava/lang/String;Ldk/zenbenix/sdk/Country;)V", "GetInit_Ljava_lang_String_Ldk_zenbenix_sdk_Country_Handler")]
		public unsafe virtual void Init (string merchantId, global::DK.Zenbenix.Sdk.Country country)
		{
			if (id_init_Ljava_lang_String_Ldk_zenbenix_sdk_Country_ == IntPtr.Zero)
				id_init_Ljava_lang_String_Ldk_zenbenix_sdk_Country_ = JNIEnv.GetMethodID (class_ref, "init", "(Ljava/lang/String;Ldk/zenbenix/sdk/Country;)V");
			IntPtr native_merchantId = JNIEnv.NewString (merchantId);
			try {
				JValue* __args = stackalloc JValue [2];
				__args [0] = new JValue (native_merchantId);
				__args [1] = new JValue (country);
				if (GetType () == ThresholdType)
					JNIEnv.CallVoidMethod  (Handle, id_init_Ljava_lang_String_Ldk_zenbenix_sdk_Country_, __args);
				else
					JNIEnv.CallNonvirtualVoidMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "init", "(Ljava/lang/String;Ldk/zenbenix/sdk/Country;)V"), __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_merchantId);
				GC.KeepAlive (country);
			}
		}

		/// <summary>
		/// Delegate for the one-argument isZenbeNixInstalled.
		/// </summary>
		static Delegate cb_isZenbeNixInstalled_Landroid_content_Context_;
#pragma warning disable 0169
		static Delegate GetIsZenbeNixInstalled_Landroid_content_Context_Handler ()
		{
			if (cb_isZenbeNixInstalled_Landroid_content_Context_ == null)
				cb_isZenbeNixInstalled_Landroid_content_Context_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, bool>) n_IsZenbeNixInstalled_Landroid_content_Context_);
			return cb_isZenbeNixInstalled_Landroid_content_Context_;
		}

		/// <summary>
		/// Maps the Context and returns the managed answer, which may come from an override, as a
		/// JNI boolean.
		/// </summary>
		static bool n_IsZenbeNixInstalled_Landroid_content_Context_ (IntPtr jnienv, IntPtr native__this, IntPtr native_context)
		{
			global::DK.Zenbenix.Sdk.ZenbeNix __this = global::Java.Lang.Object.GetObject<global::DK.Zenbenix.Sdk.ZenbeNix> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Android.Content.Context context = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_context, JniHandleOwnership.DoNotTransfer);
			bool __ret = __this.IsZenbeNixInstalled (context);
			return __ret;
		}
#pragma warning restore 0169

		static IntPtr id_isZenbeNixInstalled_Landroid_content_Context_;
		/// <summary>
		/// Returns Java's boolean directly; context is passed as a handle and kept alive until the
		/// call ends.
		/// </summary>
		[Register ("isZenbeNixInstalled", "(Landroid/content/Context;)Z", "GetIsZenbeNixInstalled_Landroid_content_Context_Handler")]
		public unsafe virtual bool IsZenbeNixInstalled (global::Android.Content.Context context)
		{
			if (id_isZenbeNixInstalled_Landroid_content_Context_ == IntPtr.Zero)
				id_isZenbeNixInstalled_Landroid_content_Context_ = JNIEnv.GetMethodID (class_ref, "isZenbeNixInstalled", "(Landroid/content/Context;)Z");
			try {
				JValue* __args = stackalloc JValue [1];
				__args [0] = new JValue (context);
				if (GetType () == ThresholdType)
					return JNIEnv.CallBooleanMethod  (Handle, id_isZenbeNixInstalled_Landroid_content_Context_, __args);
				else
					return JNIEnv.CallNonvirtualBooleanMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "isZenbeNixInstalled", "(Landroid/content/Context;)Z"), __args);
			} finally {
				GC.KeepAlive (context);
			}
		}

		/// <summary>
		/// Delegate for the isZenbeNixInstalled overload that takes a Context and a Country.
		/// </summary>
		static Delegate cb_isZenbeNixInstalled_Landroid_content_Context_Ldk_zenbenix_sdk_Country_;
#pragma warning disable 0169
		static Delegate GetIsZenbeNixInstalled_Landroid_content_Context_Ldk_zenbenix_sdk_Country_Handler ()
		{
			if (cb_isZenbeNixInstalled_Landroid_content_Context_Ldk_zenbenix_sdk_Country_ == null)
				cb_isZenbeNixInstalled_Landroid_content_Context_Ldk_zenbenix_sdk_Country_ = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr, IntPtr, bool>) n_IsZenbeNixInstalled_Landroid_content_Context_Ldk_zenbenix_sdk_Country_);
			return cb_isZenbeNixInstalled_Landroid_content_Context_Ldk_zenbenix_sdk_Country_;
		}

		static bool n_IsZenbeNixInstalled_Landroid_content_Context_Ldk_zenbenix_sdk_Country_ (IntPtr jnienv, IntPtr native__this, IntPtr native_context, IntPtr native_country)
		{
			global::DK.Zenbenix.Sdk.ZenbeNix __this = global::Java.Lang.Object.GetObject<global::DK.Zenbenix.Sdk.ZenbeNix> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
			global::Android.Content.Context context = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_context, JniHandleOwnership.DoNotTransfer);
			global::DK.Zenbenix.Sdk.Country country = global::Java.Lang.Object.GetObject<global::DK.Zenbenix.Sdk.Country> (native_country, JniHandleOwnership.DoNotTransfer);
			bool __ret = __this.IsZenbeNixInstalled (context, country);
			return __ret;
		}
#pragma warning restore 0169

		static IntPtr id_isZenbeNixInstalled_Landroid_content_Context_Ldk_zenbenix_sdk_Country_;
		/// <summary>
		/// Same as the one-argument form with country in the second slot; both references are kept
		/// alive over the call.
		/// </summary>
		[Register ("isZenbeNixInstalled", "(Landroid/content/Context;Ldk/zenbenix/sdk/Country;)Z", "GetIsZenbeNixInstalled_Landroid_content_Context_Ldk_zenbenix_sdk_Country_Handler")]
		public unsafe virtual bool IsZenbeNixInstalled (global::Android.Content.Context context, global::DK.Zenbenix.Sdk.Country country)
		{
			if (id_isZenbeNixInstalled_Landroid_content_Context_Ldk_zenbenix_sdk_Country_ == IntPtr.Zero)
				id_isZenbeNixInstalled_Landroid_content_Context_Ldk_zenbenix_sdk_Country_ = JNIEnv.GetMethodID (class_ref, "isZenbeNixInstalled", "(Landroid/content/Context;Ldk/zenbenix/sdk/Country;)Z");
			try {
				JValue* __args = stackalloc JValue [2];
				__args [0] = new JValue (context);
				__args [1] = new JValue (country);
				if (GetType () == ThresholdType)
					return JNIEnv.CallBooleanMethod  (Handle, id_isZenbeNixInstalled_Landroid_content_Context_Ldk_zenbenix_sdk_Country_, __args);
				else
					return JNIEnv.CallNonvirtualBooleanMethod  (Handle, ThresholdClass, JNIEnv.GetMethodID (ThresholdClass, "isZenbeNixInstalled", "(Landroid/content/Context;Ldk/zenbenix/sdk/Country;)Z"), __args);
			} finally {
				GC.KeepAlive (context);
				GC.KeepAlive (country);
			}
		}

		/// <summary>
		/// Method ID for the static Java reset method, found with GetStaticMethodID against
		/// class_ref.
		/// </summary>
		static IntPtr id_reset;
		[Register ("reset", "()V", "")]
		public static void Reset ()
		{
			if (id_reset == IntPtr.Zero)
				id_reset = JNIEnv.GetStaticMethodID (class_ref, "reset", "()V");
			try {
				// Passes no arguments; CallStaticVoidMethod runs the static Java method directly
				// on class_ref.
				JNIEnv.CallStaticVoidMethod  (class_ref, id_reset);
			} finally {
			}
		}

	}
}
