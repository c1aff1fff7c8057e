/*
 * Wraps a GroupPropertyPageControl for the given group as the sheet's general tab.
 */
using System.Windows.Forms;
using Microsoft.ManagementConsole;

using PELRILOR.ServerSideComponents;
using PELRILOR.Management.Controls;
using PELRILOR.ServerSideComponents.Security;

namespace PELRILOR.Management.Internal
{
    internal sealed class GroupPropertyPage : PropertyPage
    {
        public GroupPropertyPage(HBGroup group)
        {
            this.Control = new GroupPropertyPageControl(group);
            this.Title = "Общие";
        }
    }
}
