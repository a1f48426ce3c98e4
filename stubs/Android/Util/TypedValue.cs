// Stand-in for Mono.Android's Android.Util.TypedValue / ComplexUnitType: converts a dimension to pixels.
using System;

namespace Android.Util
{
    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1,
        Sp = 2,
    }

    public class TypedValue : Java.Lang.Object
    {
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics)
        {
            switch (unit)
            {
                case ComplexUnitType.Px: return value;
                case ComplexUnitType.Dip: return value * metrics.Density;
                case ComplexUnitType.Sp: return value * metrics.ScaledDensity;
                default: throw new ArgumentOutOfRangeException(nameof(unit), unit, null);
            }
        }
    }
}
