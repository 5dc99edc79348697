// Stand-in for the host program's NumericTextBox (common controls): a TextBox that takes only
// digits, one decimal point and a leading minus.
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Input;

namespace Bravevia.Laser.CommonControls
{
    public class NumericTextBox : TextBox
    {
        private static readonly Regex Numeric = new Regex(@"^-?\d*\.?\d*$");

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            string proposed = Text.Remove(SelectionStart, SelectionLength).Insert(SelectionStart, e.Text);
            e.Handled = !Numeric.IsMatch(proposed);
            base.OnPreviewTextInput(e);
        }
    }
}
