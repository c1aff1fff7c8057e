using Microsoft.ManagementConsole;

using PELRILOR.Management.Controls;
using PELRILOR.ServerSideComponents.Security;

namespace PELRILOR.Management.Internal
{
    /// <summary>
    /// General page for a database: its name and data file, from TablespacePropertyPageControl.
    /// </summary>
    internal sealed class TablespacePropertyPage : PropertyPage
    {
        public TablespacePropertyPage(HBTablespace tablespace)
        {
            this.Control = new TablespacePropertyPageControl(tablespace);
            this.Title = "Общие";
        }
    }
}
