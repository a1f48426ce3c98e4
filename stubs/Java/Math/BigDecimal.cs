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
