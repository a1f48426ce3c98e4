// Stand-in for Mono.Android's Android.Util.TypedValue / ComplexUnitType: converts a dimension to pixels.
using System;

namespace Android.Util
{
    public enum ComplexUnitType
    {
        Dip = 1,
    }

    public class TypedValue : Java.Lang.Object
    {
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics)
        {
            switch (unit)
            {
                case ComplexUnitType.Dip: return value * metrics.Density;
                default: throw new ArgumentOutOfRangeException(nameof(unit), unit, null);
            }
        }
    }
}
