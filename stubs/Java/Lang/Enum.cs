// Stand-in for Mono.Android's Java.Lang.Enum: the base of bound Java enums.
using System;
using Android.Runtime;

namespace Java.Lang
{
    public abstract class Enum : Object
    {
        protected Enum(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }
    }
}
