/*
 * Wraps a fixed string: FromFixedText is the only way to build one, and both ToUSEnglish and
 * ToString return that text unchanged.
 */
namespace Brimeto.Notelib
{
    public class NLSmartString
    {
        private readonly string text;

        private NLSmartString(string text)
        {
            this.text = text;
        }

        public static NLSmartString FromFixedText(string text)
        {
            return new NLSmartString(text);
        }

        public string ToUSEnglish()
        {
            return text;
        }

        public override string ToString()
        {
            return text;
        }
    }

    public interface INLFormattableSmartString
    {
        NLSmartString ToSmartString();
    }
}
