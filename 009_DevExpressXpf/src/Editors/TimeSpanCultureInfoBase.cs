/*
 * Extends CultureInfo with one abstract hook, GetStringLiteral, which a derived culture implements
 * to give the text for a literal type and numeric value. The constructors only forward a name or
 * culture identifier, and optionally the user-override flag, to CultureInfo.
 */
using System.Globalization;

namespace DevExpress.Xpf.Editors
{
    public abstract class TimeSpanCultureInfoBase : CultureInfo
    {
        public abstract string GetStringLiteral(TimeSpanStringLiteralType type, long value);

        protected TimeSpanCultureInfoBase(string name) : base(name)
        {
        }

        protected TimeSpanCultureInfoBase(string name, bool useUserOverride) : base(name, useUserOverride)
        {
        }

        protected TimeSpanCultureInfoBase(int culture) : base(culture)
        {
        }

        protected TimeSpanCultureInfoBase(int culture, bool useUserOverride) : base(culture, useUserOverride)
        {
        }
    }
}
