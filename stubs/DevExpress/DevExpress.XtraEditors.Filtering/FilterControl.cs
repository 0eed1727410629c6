// Stand-in for DevExpress XtraEditors.Filtering: FilterControl, where the user writes a filter in the criteria
// language (shown here as a text box that keeps the text only when it parses).
using System;
using System.Windows.Forms;
using DevExpress.Data.Filtering;

namespace DevExpress.XtraEditors.Filtering
{
    public class FilterControl : TextBox
    {
        private CriteriaOperator criteria;

        public FilterControl()
        {
            Multiline = true;
            Validating += (sender, e) =>
            {
                try
                {
                    criteria = CriteriaOperator.Parse(Text, out _);
                    FilterChanged?.Invoke(this, EventArgs.Empty);
                }
                catch (CriteriaParserException exception)
                {
                    MessageBox.Show(exception.Message);
                    e.Cancel = true;
                }
            };
        }

        public event EventHandler FilterChanged;

        public object SourceControl { get; set; }

        public CriteriaOperator FilterCriteria
        {
            get => criteria;
            set
            {
                criteria = value;
                Text = CriteriaOperator.ToString(value);
            }
        }

        public string FilterString
        {
            get => CriteriaOperator.ToString(criteria);
            set => FilterCriteria = CriteriaOperator.Parse(value, out _);
        }
    }
}
