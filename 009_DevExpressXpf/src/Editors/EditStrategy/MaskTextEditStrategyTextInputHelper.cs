/*
 * Recognizes text input that should be ignored by exact match against three strings, built once in
 * the static constructor: the KeySystemCodeEscape character, the KeySystemCodeEnter character, and
 * enter followed by KeySystemCodeLineFeed.
 */
namespace DevExpress.Xpf.Editors.EditStrategy
{
    using System.Collections.Generic;
    using DevExpress.Xpf.Utils;

    internal static class MaskTextEditStrategyTextInputHelper
    {
        static readonly List<string> IngoredStrings;
        static MaskTextEditStrategyTextInputHelper()
        {
            IngoredStrings = new List<string>();
            var enter = ((char)KeyboardHelper.KeySystemCodeEnter).ToString();
            IngoredStrings.Add(((char)KeyboardHelper.KeySystemCodeEscape).ToString());
            IngoredStrings.Add(enter);
            IngoredStrings.Add(enter + ((char)KeyboardHelper.KeySystemCodeLineFeed).ToString());
        }

        public static bool ShouldIgnoreTextInput(string s)
        {
            // Only the whole string is compared, so longer input that merely contains one of these
            // characters is not ignored.
            return IngoredStrings.Contains(s);
        }
    }
}
