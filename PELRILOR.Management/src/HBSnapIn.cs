/*
 * Registers the MMC snap-in, builds its scope tree of three list-view nodes and owns the single
 * server connection that the views and property pages share. _SignIn opens the connection, first
 * from OnShowInitializationWizard when the snap-in is added and then lazily from Connection
 * whenever it is null. The connection is disposed at shutdown. Error messages go through the
 * console's dialog service by way of ErrorMessageBox and InternalMessageBox.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using Microsoft.ManagementConsole;
using Microsoft.ManagementConsole.Advanced;

using PELRILOR.ServerSideComponents;
using PELRILOR.Management.Properties;
using PELRILOR.ServerSideComponents.Connection;
using PELRILOR.Management.Forms;

namespace PELRILOR.Management
{
    [SnapInSettings("C01D1661-8863-4872-BDAD-77CD069D5C8F",
        DisplayName = "HB 2.0",
        Description = "Администрирование HB 2.0",
        Vendor = "VELVAVEL SOFTWARE")]
    public sealed class HBSnapIn : SnapIn
    {
        /// <summary>
        /// Null until a sign-in succeeds, and null again after a failed Open.
        /// </summary>
        private IHBConnection _connect;
        
        public HBSnapIn()
        {
            // The order of these adds fixes the image indexes used below: 0 for the root, 1 for
            // the databases node, 3 for the users node and 4 for the groups node.
            this.SmallImages.Add(Resources._money);
            this.SmallImages.Add(Resources.databases);
            this.SmallImages.Add(Resources.db);
            this.SmallImages.Add(Resources.user);
            this.SmallImages.Add(Resources.group);

            this.RootNode = new ScopeNode
            {
                DisplayName = "HB 2.0",
                ImageIndex = 0,
                SelectedImageIndex = 0
            };

            // Children.Add returns the new node's index, which is used here to set its name; the
            // three adds give positions 0, 1 and 2, and the blocks below address those positions
            // directly, so reordering these lines would attach views and icons to the wrong nodes.
            this.RootNode.Children[this.RootNode.Children.Add(new ScopeNode())].DisplayName = "Базы данных";
            this.RootNode.Children[this.RootNode.Children.Add(new ScopeNode())].DisplayName = "Пользователи";
            this.RootNode.Children[this.RootNode.Children.Add(new ScopeNode())].DisplayName = "Группы";

            var tablespaceView = new MmcListViewDescription
            {
                DisplayName = "display name",
                ViewType = typeof(Internal.TablespacesListView),
                Options = MmcListViewOptions.ExcludeScopeNodes

            };
            this.RootNode.Children[0].ViewDescriptions.Add(tablespaceView);
            this.RootNode.Children[0].ViewDescriptions.DefaultIndex = 0;
            this.RootNode.Children[0].ImageIndex = 1;
            this.RootNode.Children[0].SelectedImageIndex = 1;

            var usersView = new MmcListViewDescription
            {
                DisplayName = "display name",
                ViewType = typeof(Internal.UsersListView),
                Options = MmcListViewOptions.ExcludeScopeNodes

            };
            this.RootNode.Children[1].ViewDescriptions.Add(usersView);
            this.RootNode.Children[1].ViewDescriptions.DefaultIndex = 0;
            this.RootNode.Children[1].ImageIndex = 3;
            this.RootNode.Children[1].SelectedImageIndex = 3;

            var groupsView = new MmcListViewDescription
            {
                DisplayName = "display name",
                ViewType = typeof(Internal.GroupsListView),
                Options = MmcListViewOptions.ExcludeScopeNodes

            };
            this.RootNode.Children[2].ViewDescriptions.Add(groupsView);
            this.RootNode.Children[2].ViewDescriptions.DefaultIndex = 0;
            this.RootNode.Children[2].ImageIndex = 4;
            this.RootNode.Children[2].SelectedImageIndex = 4;
        }

        /// <summary>
        /// Shows the login dialog through the console and, on OK, opens a new connection with the
        /// entered credentials and returns true; Cancel returns false without touching _connect,
        /// and an HBException from Open is reported and also returns false.
        /// </summary>
        private Boolean _SignIn()
        {
            Login dlog = new Login(this.DisplayName);
            if (this.Console.ShowDialog(dlog) == DialogResult.OK)
            {
                try
                {
                    _connect = new HBConnection();
                    _connect.Open(dlog.User, dlog.Password);
                    return true;
                }
                catch (HBException ex)
                {
                    // The connection that did not open is dropped, so Connection asks again.
                    _connect.Dispose();
                    _connect = null;
                    ErrorMessageBox(ex.Message);
                }
            }
            return false;
        }

        internal void ErrorMessageBox(String message)
        {
            InternalMessageBox(message, this.DisplayName, MessageBoxButtons.OK, MessageBoxIcon.Stop);
        }

        internal DialogResult InternalMessageBox(String text, String caption, MessageBoxButtons buttons, MessageBoxIcon icons)
        {
            MessageBoxParameters mbp = new MessageBoxParameters()
            {
                Text = text,
                Caption = caption,
                Buttons = buttons,
                Icon = icons
            };
            // The dialog is shown through the console, so it is modal to the MMC window, and the
            // chosen button is returned.
            return this.Console.ShowDialog(mbp);
        }

        protected override Boolean OnShowInitializationWizard()
        {
            base.OnShowInitializationWizard();
            // The wizard's result is the sign-in outcome, so a cancelled or failed login returns
            // false.
            return _SignIn();
        }

        protected override void OnShutdown(Microsoft.ManagementConsole.AsyncStatus status)
        {
            base.OnShutdown(status);
            // A connection exists only if a sign-in succeeded.
            if (_connect != null)
            {
                _connect.Dispose();
            }
        }

        public IHBConnection Connection
        {
            get
            {
                // Each read while no connection is open prompts for a login again; if that login
                // is cancelled or fails, the getter returns null, so callers must allow for it.
                if (_connect == null)
                {
                    _SignIn();
                }
                return _connect;
            }
        }

        public String DisplayName
        {
            get
            {
                object[] attributes = this.GetType().GetCustomAttributes(typeof(SnapInSettingsAttribute), false);
                // Reads the name from the SnapInSettings attribute on this class, which gives "HB
                // 2.0"; index 0 is valid because the attribute is declared on the class.
                return ((SnapInSettingsAttribute)attributes[0]).DisplayName;
            }
        }
    }
}
