using System;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

/// <summary>
/// TextBlock whose Text turns every http and https address into a Hyperlink; a click on one
/// raises HyperlinkClick with that address.
/// </summary>
internal class LinkTextBlock : TextBlock {
    // Trailing punctuation is left out, so a link that ends a sentence does not take its period.
    private static readonly Regex s_linkRegex = new Regex(@"https?://\S*[^\s.,;:!?)'""]");

    private string _text;

    public new string Text {
        get { return _text; }
        set {
            _text = value;
            Inlines.Clear();

            if (value == null)
                return;

            int textIndex = 0;
            foreach (Match match in s_linkRegex.Matches(value)) {
                if (match.Index > textIndex)
                    Inlines.Add(new Run(value.Substring(textIndex, match.Index - textIndex)));

                string link = match.Value;
                var hyperlink = new Hyperlink(new Run(link));
                if (LinkForeground != null)
                    hyperlink.Foreground = LinkForeground;

                hyperlink.Click += (sender, e) => HyperlinkClick?.Invoke(this, new HyperlinkClickEventArgs(link));
                Inlines.Add(hyperlink);

                textIndex = match.Index + match.Length;
            }

            if (textIndex < value.Length)
                Inlines.Add(new Run(value.Substring(textIndex)));
        }
    }

    /// <summary>
    /// Brush of the links; set it before Text.
    /// </summary>
    public Brush LinkForeground { get; set; }

    public event EventHandler<HyperlinkClickEventArgs> HyperlinkClick;
}

internal class HyperlinkClickEventArgs : EventArgs {
    public string Link { get; private set; }

    public HyperlinkClickEventArgs(string link) {
        Link = link;
    }
}
