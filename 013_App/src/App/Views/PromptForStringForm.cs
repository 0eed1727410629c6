/*
 * Dialog that asks for a line of text. The constructor sets the title, prompt and starting text,
 * and can add autocomplete suggestions. The Validating handler applies an optional rule before
 * EnteredText is read.
 */
using System.Windows.Forms;
using System.ComponentModel;
using DevExpress.XtraEditors;
using System.Linq;


namespace App.Views
{
    partial class PromptForStringForm : DevExpress.XtraEditors.XtraForm
    {
        private global::Commands.StringTransform validator_;

        public PromptForStringForm(string titleText, string promptText, string currentText, string[] sourceText, global::Commands.StringTransform validator)
        {
            InitializeComponent();

            Text = titleText;
            promptLabel_.Text = promptText;
            validator_ = validator;

            newStringTextBox_.Text = currentText;
            // Selecting all lets typing replace the starting text at once.
            newStringTextBox_.SelectAll();
            if (sourceText != null && sourceText.Length > 0)
            {
                AutoCompleteStringCollection autoText = new AutoCompleteStringCollection();

                // The prompt text becomes the first suggestion unless blank; the filter below
                // drops copies of it from sourceText so it is not listed twice.
                if (!string.IsNullOrWhiteSpace(promptText))
                    autoText.Add(promptText);

                foreach (string aline in sourceText.Where((a) => { return a != promptText;}))
                    autoText.Add(aline);

                // Suggestions are attached to the editor's inner MaskBox in suggest-and-append
                // mode.
                newStringTextBox_.MaskBox.AutoCompleteSource = AutoCompleteSource.CustomSource;
                newStringTextBox_.MaskBox.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
                newStringTextBox_.MaskBox.AutoCompleteCustomSource = autoText;

            }
        }

        void OnValidating(object sender, CancelEventArgs e)
        {
            if (validator_ != null)
            {
                // Unlike the integer prompt, this runs even on empty text, and any non-null
                // message, even an empty one, rejects the input.
                string msg = validator_(newStringTextBox_.Text);
                if ( msg != null )
                {
                    errorProvider_.SetError(newStringTextBox_, msg);
                    e.Cancel = true;
                }
            }
        }

        public string EnteredText => newStringTextBox_.Text;
    }
}
