/*
 * A WPF TextBox subclass with no added behaviour or state.
 */
namespace GUI.UControls
{
    public class ucNumericTextBox : System.Windows.Controls.TextBox
    {
        public ucNumericTextBox() : base()
        {

        }
    }
}
