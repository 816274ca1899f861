// Stand-in for the HtmlLabel plugin (HtmlLabel.Plugin.Forms.PreCompiled, LabelHtml.Forms.Plugin.Droid): a Label whose
// Text is HTML. Nothing is drawn, so the label also keeps the text as a reader sees it (tags dropped, entities decoded,
// breaks and paragraphs as new lines, list items as bullets) in PlainText and in FormattedText, which the text screen shows.
using System.Net;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace HtmlLabel.Plugin.Forms.PreCompiled
{
    public class HtmlLabel : Label
    {
        static readonly Regex breaks = new Regex(@"<\s*(br|/p|/div|/h[1-6]|/li|/tr)\b[^>]*>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        static readonly Regex items = new Regex(@"<\s*li\b[^>]*>", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        static readonly Regex hidden = new Regex(@"<\s*(script|style)\b.*?<\s*/\s*\1\s*>", RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled);
        static readonly Regex tags = new Regex(@"<[^>]*>", RegexOptions.Compiled);
        static readonly Regex spaces = new Regex(@"[ \t\r\f\v]+", RegexOptions.Compiled);
        static readonly Regex blankLines = new Regex(@"\s*\n\s*", RegexOptions.Compiled);

        /// <summary>The HTML of Text as plain text.</summary>
        public string PlainText { get; private set; }

        /// <summary>
        /// The plugin has no PlainText and turns HTML into text only when drawing natively; here
        /// the conversion runs on every change of Text.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            if (propertyName == nameof(Text))
            {
                PlainText = ToPlainText(Text);
                FormattedText = PlainText == null ? null : new FormattedString { Spans = { new Span { Text = PlainText } } };
            }
            base.OnPropertyChanged(propertyName);
        }

        static string ToPlainText(string html)
        {
            if (html == null)
                return null;
            var text = hidden.Replace(html.Replace("\r", "").Replace("\n", " "), "");
            text = breaks.Replace(text, "\n");
            text = items.Replace(text, "\n• ");
            text = tags.Replace(text, "");
            text = WebUtility.HtmlDecode(text).Replace('\u00A0', ' ');
            text = spaces.Replace(text, " ");
            return blankLines.Replace(text, "\n").Trim();
        }
    }
}

namespace LabelHtml.Forms.Plugin.Droid
{
    public static class HtmlLabelRenderer
    {
        /// <summary>Registers the Android renderer; nothing is drawn here.</summary>
        public static void Initialize()
        {
        }
    }
}
