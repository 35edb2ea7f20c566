/*
 * A text box that keeps only A, G, T and C, upper-cased and split into groups of three by single
 * spaces, and it reformats its own text on every edit. After an insertion the caret keeps the same
 * number of characters after it. TextChanged is passed on only when the formatted text differs
 * from the last text it reported.
 */
using System.Linq;
using System.Text;
using System.Windows.Controls;

namespace PellaRa.BridaRa.View.UI.Controls
{
    public class DNATextBox : TextBox
    {
        /// <summary>
        /// Guards against reentry, because assigning Text inside the handler fires OnTextChanged
        /// again. That nested call returns at once while this flag is set.
        /// </summary>
        private bool _isTextChanging = false;
        private string _rawText = string.Empty;

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            if (_isTextChanging) return;
            _isTextChanging = true;

            try
            {
                var textChange = e.Changes.First();

                // Counts the characters after the inserted text. Example: G typed at offset 2 into
                // "ACTA" gives "ACGTA", so preLen = 5 - 2 - 1 = 2. The result formats to "ACG TA",
                // and the caret goes to 6 - 2 = 4, just after G and the space.
                int preLen = 0;
                if (textChange.AddedLength > 0)
                    preLen = this.Text.Length - textChange.Offset - textChange.AddedLength;

                this.Text = FormatDNAText(this.Text);

                if (textChange.AddedLength > 0)
                    this.Select(this.Text.Length - preLen, 0);
                else
                    this.Select(textChange.Offset, 0);

                // Edits that formatting undoes, such as typing a digit, leave the text unchanged,
                // so they raise no TextChanged.
                if (_rawText != this.Text)
                {
                    _rawText = this.Text;
                    base.OnTextChanged(e);
                }
            }
            finally
            {
                _isTextChanging = false;
            }
        }

        private static readonly char[] AllowedChars = new char[] { 'A', 'G', 'T', 'C' };
        /// <summary>
        /// A space is added before any character that follows a full group, even a disallowed one,
        /// and Trim drops a trailing space. Example: "acgtx ga" becomes "ACG TGA", and "ACGX"
        /// becomes "ACG " and then "ACG".
        /// </summary>
        private string FormatDNAText(string s)
        {
            StringBuilder sb = new StringBuilder();
            char[] chars = s.ToUpper().ToCharArray();
            int i = 0;

            foreach (char c in chars)
            {
                if (i == 3)
                {
                    sb.Append(" ");
                    i = 0;
                }

                if (AllowedChars.Contains(c))
                {
                    sb.Append(c);
                    i++;
                }
            }

            return sb.ToString().Trim();
        }
    }
}
