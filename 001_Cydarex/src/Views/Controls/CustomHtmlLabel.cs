namespace Cydarex.Views.Controls
{
    /// <summary>
    /// A label whose text is HTML (news and announcement posts), shown as the reader sees it.
    /// </summary>
    public class CustomHtmlLabel : HtmlLabel.Plugin.Forms.PreCompiled.HtmlLabel
    {
    }
}
