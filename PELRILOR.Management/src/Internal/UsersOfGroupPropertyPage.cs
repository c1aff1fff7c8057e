/*
 * Edits the members of a group with the same pending-change scheme as the tablespace page. Adds
 * and removes are collected from UsersOfEntityPropertyPageControl and sent as RevokeGroup and
 * GrantGroup calls when the changes are applied. The page creates a group collection for those
 * calls and a user collection for the control, and disposes both in OnDestroy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Microsoft.ManagementConsole;

using PELRILOR.ServerSideComponents;
using PELRILOR.Management.Controls;
using PELRILOR.ServerSideComponents.Security;
using PELRILOR.ServerSideComponents.Connection;

namespace PELRILOR.Management.Internal
{
    internal sealed class UsersOfGroupPropertyPage : PropertyPage
    {
        IHBGroupCollection _groups;
        /// <summary>
        /// Passed only to the control to list candidate users; the page's own calls go through
        /// _groups.
        /// </summary>
        IHBUserCollection _users;
        String _group_name;
        UsersOfEntityPropertyPageControl _control;
        private List<String> _added_items = new List<string>();
        private List<String> _removed_items = new List<String>();

        public UsersOfGroupPropertyPage(HBGroup group, IHBConnection connection)
        {
            _groups = connection.CreateHBGroupCollection();
            _users = connection.CreateHBUserCollection();

            _group_name = group.Name;

            this.Title = "Пользователи";
            _control = new UsersOfEntityPropertyPageControl(group, _users);
            _control.Text = String.Format("Члены группы \"{0}\":", group.Name);
            this.Control = _control;

            _control.ItemAdded += (sender, e) =>
            {
                // A name that is pending removal is taken off that list instead of being queued as
                // a grant, so removing and then re-adding a member sends nothing.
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
                // Removing a member that was added in this session just drops the pending grant.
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
            if (_users != null)
            {
                _users.Dispose();
            }
            if (_groups != null)
            {
                _groups.Dispose();
            }
        }

        protected override Boolean OnApply()
        {
            if (this.Dirty)
            {
                try
                {
                    foreach (String item in _removed_items)
                    {
                        // The group name comes first and the member name second; all revokes run
                        // before any grants.
                        _groups.RevokeGroup(_group_name, item);
                    }
                    foreach (String item in _added_items)
                    {
                        _groups.GrantGroup(_group_name, item);
                    }
                    // The lists are cleared only after all calls succeed, so a failure keeps every
                    // pending change for the next Apply.
                    _removed_items.Clear();
                    _added_items.Clear();
                    return true;
                }
                catch (HBException e)
                {
                    ((HBSnapIn)this.ParentSheet.SnapIn).ErrorMessageBox(e.Message);
                    return false;
                }
            }
            // With nothing pending, Apply returns false and makes no server calls.
            return false;
        }

        protected override Boolean OnOK()
        {
            // The sheet stays open when applying fails, so the changes can be sent again.
            return !this.Dirty || this.OnApply();
        }
    }
}
