/*
 * Dialog that asks for a whole number. The constructor fills in the title, prompt, position and
 * starting value. The text box's Validating event applies an optional rule, and GetEnteredNumber
 * reads the result afterwards.
 */
namespace App.Views
{
	internal partial class PromptForIntegerForm : DevExpress.XtraEditors.XtraForm
	{
		private global::Commands.IntegerLabelFormatter validator_;

		public PromptForIntegerForm(string titleText, string promptText, System.Drawing.Point location, int? defaultValue, global::Commands.IntegerLabelFormatter validator)
		{
			InitializeComponent();

			Text = titleText;
			promptLabel_.Text = promptText;
			// Manual start position makes the form use the Location set below.
			StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			Location = location;
			validator_ = validator;

			// A null default leaves the box empty; defaultValue 5 shows "5".
			newIntegerTextBox_.Text = defaultValue.HasValue ? defaultValue.ToString() : string.Empty;
			newIntegerTextBox_.Properties.AllowNullInput = DevExpress.Utils.DefaultBoolean.False;
			newIntegerTextBox_.Select();
		}

		void OnValidating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// A missing validator or empty text skips all checks; Cancel never reaches here
			// because its CausesValidation is false.
			if ((validator_ != null) && (newIntegerTextBox_.Text != string.Empty))
			{
				int integerValue;
                // If parsing fails, the text is rejected before the rule is checked.
                if (!int.TryParse(newIntegerTextBox_.Text, out integerValue))
                {
                    errorProvider_.SetError(newIntegerTextBox_, "Enter a whole number.");
                    e.Cancel = true;
                    return;
                }

				// A null or empty message accepts the value; any other message is shown beside the
				// box, and cancelling keeps focus there.
				string msg = validator_(integerValue);
				if ((msg != null) && (msg != string.Empty))
				{
					errorProvider_.SetError(newIntegerTextBox_, msg);
					e.Cancel = true;
				}
			}
		}

		public int GetEnteredNumber()
		{
			// Empty text yields 0, the same as an entered 0.
			if (newIntegerTextBox_.Text != string.Empty)
			{
				return System.Convert.ToInt32(newIntegerTextBox_.Text);
			}
			return 0;
		}
	}
}
