// Stand-in for Mono.Android's Java.Math.BigDecimal: an exact decimal number (unscaled value and scale).
// It is its own Java object in the stand-in VM (see Java.Lang.Object).
using System.Globalization;
using System.Numerics;

namespace Java.Math
{
    public class BigDecimal : Java.Lang.Object
    {
        readonly BigInteger unscaled;
        readonly int scale;

        /// <summary>The exact value of the double, as Java's BigDecimal(double): 0.1 gives 0.1000000000000000055511151231257827021181583404541015625.</summary>
        public BigDecimal(double val)
        {
            if (double.IsNaN(val) || double.IsInfinity(val))
                throw new System.FormatException("Infinite or NaN");
            long bits = System.BitConverter.DoubleToInt64Bits(val);
            int exponent = (int)((bits >> 52) & 0x7FF);
            long mantissa = bits & 0xFFFFFFFFFFFFFL;
            if (exponent == 0)
                exponent = 1;
            else
                mantissa |= 1L << 52;
            exponent -= 1075;
            if (mantissa == 0)
                return;
            while ((mantissa & 1) == 0) {
                mantissa >>= 1;
                exponent++;
            }
            // mantissa * 2^exponent; for a negative exponent that is mantissa * 5^-exponent / 10^-exponent.
            unscaled = exponent >= 0 ? new BigInteger(mantissa) << exponent : mantissa * BigInteger.Pow(5, -exponent);
            scale = exponent >= 0 ? 0 : -exponent;
            if (bits < 0)
                unscaled = -unscaled;
        }

        /// <summary>The exact value of a decimal text, as Java's BigDecimal(String): "12.50" has unscaled value 1250 and scale 2.</summary>
        public BigDecimal(string val)
        {
            int point = val.IndexOf('.');
            scale = point < 0 ? 0 : val.Length - point - 1;
            unscaled = BigInteger.Parse(point < 0 ? val : val.Remove(point, 1), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture);
        }

        public override string ToString()
        {
            var digits = BigInteger.Abs(unscaled).ToString(CultureInfo.InvariantCulture).PadLeft(scale + 1, '0');
            var text = scale == 0 ? digits : digits.Substring(0, digits.Length - scale) + "." + digits.Substring(digits.Length - scale);
            return unscaled.Sign < 0 ? "-" + text : text;
        }
    }
}
