using System.Windows.Forms;

namespace WeldeNix.CodeLib
{
    /// <summary>Writes log lines to the end of a text box.</summary>
    public class TextBoxLogger
    {
        private readonly TextBox textBox;

        public TextBoxLogger(TextBox textBox)
        {
            this.textBox = textBox;
        }

        public void WriteLine(string message)
        {
            textBox.AppendText(message + "\r\n");
        }
    }
}
