// Stand-in of MMC 3.0 (Microsoft.ManagementConsole.Advanced): the console's dialogs, shown over the
// console window as MMC shows them.
using System.Windows.Forms;

namespace Microsoft.ManagementConsole.Advanced
{
    public sealed class Console
    {
        // The console window, once the snap-in is in one.
        internal IWin32Window Owner;

        internal Console()
        {
        }

        public DialogResult ShowDialog(Form form)
        {
            return form.ShowDialog(Owner);
        }

        public DialogResult ShowDialog(MessageBoxParameters parameters)
        {
            return MessageBox.Show(Owner, parameters.Text, parameters.Caption, parameters.Buttons, parameters.Icon);
        }
    }

    public sealed class MessageBoxParameters
    {
        public string Text { get; set; }
        public string Caption { get; set; }
        public MessageBoxButtons Buttons { get; set; }
        public MessageBoxIcon Icon { get; set; }
    }
}
