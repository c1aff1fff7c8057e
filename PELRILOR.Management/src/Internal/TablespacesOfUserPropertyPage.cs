/*
 * Edits which tablespaces a user may use. The shared control shows the list, while this page
 * records adds and removes as pending changes and sends them to the server on Apply or OK. It owns
 * its tablespace collection, which it creates from the connection and disposes in OnDestroy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.ManagementConsole;

using PELRILOR.ServerSideComponents;
using PELRILOR.Management.Controls;
using PELRILOR.ServerSideComponents.Security;
using PELRILOR.ServerSideComponents.Connection;

namespace PELRILOR.Management.Internal
{
    internal sealed class TablespacesOfUserPropertyPage : PropertyPage
	{
        /// <summary>
        /// Created for each page and also handed to the control, so it has to stay alive until
        /// OnDestroy.
        /// </summary>
        IHBTablespaceCollection _tablespaces;
        String _user_name;
        TablespaceOfEntityPropertyPageControl _control;
        private List<String> _added_items = new List<string>();
        private List<String> _removed_items = new List<String>();

        public TablespacesOfUserPropertyPage(HBUser user, IHBConnection connection)
		{
            _tablespaces = connection.CreateHBTablespaceCollection();
            _user_name = user.Name;

            this.Title = "Базы данных";
            _control = new TablespaceOfEntityPropertyPageControl(user, _tablespaces);
            _control.Text = "Доступные базы данных:";
            // The control's Name becomes the caption of its duplicate-item warning.
            _control.Name = this.Title;
            this.Control = _control;

            _control.ItemAdded += (sender, e) =>
            {
                // Re-adding a name that is pending removal cancels the removal instead of
                // recording a grant: removing X and then adding X leaves both lists empty, so
                // Apply sends nothing for X.
                if (!_removed_items.Contains(e.Item))
                {
                    _added_items.Add(e.Item);
                }
                else
                {
                    _removed_items.Remove(e.Item);
                }
                this.Dirty = true;
            };
            _control.ItemRemoved += (sender, e) =>
            {
                // In the same way, removing a name that was added in this session just drops the
                // pending grant.
                if (!_added_items.Contains(e.Item))
                {
                    _removed_items.Add(e.Item);
                }
                else
                {
                    _added_items.Remove(e.Item);
                }
                this.Dirty = true;
            };
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (_tablespaces != null)
            {
                _tablespaces.Dispose();
            }
        }

        protected override Boolean OnApply() 
        {
            if (this.Dirty)
            {
                try
                {
                    // Revokes are sent before grants.
                    foreach (String item in _removed_items)
                    {
                        _tablespaces.RevokeTablespaceFromUser(item, _user_name);
                    }
                    foreach (String item in _added_items)
                    {
                        _tablespaces.GrantTablespaceToUser(item, _user_name);
                    }
                    // The pending lists are cleared only after every call succeeds; on an
                    // HBException they are left as they are and the error is shown.
                    _removed_items.Clear();
                    _added_items.Clear();
                }
                catch (HBException e)
                {
                    ((HBSnapIn)this.ParentSheet.SnapIn).ErrorMessageBox(e.Message);
                    return false;
                }
                return true;
            }
            // With nothing pending, Apply returns false without calling the server.
            return false;
        }

        protected override Boolean OnOK()
        {
            // The sheet stays open when applying fails, so the changes can be sent again.
            return !this.Dirty || this.OnApply();
        }
    }
}
