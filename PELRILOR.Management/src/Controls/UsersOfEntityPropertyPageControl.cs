using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

using PELRILOR.Management.Properties;
using PELRILOR.ServerSideComponents.Security;

namespace PELRILOR.Management.Controls
{
    /// <summary>
    /// Lists the users that a database is granted to, or the members of a group, and offers the
    /// other users to add.
    /// </summary>
    internal sealed class UsersOfEntityPropertyPageControl : SecurityPageControl
    {
        private IHBUserCollection _users;

        public UsersOfEntityPropertyPageControl(HBTablespace tablespace, IHBUserCollection users)
        {
            _users = users;
            using (IHBUserCollection granted = users.UsersOfTablespace(tablespace.Name))
            {
                _LoadItems(granted);
            }
        }

        public UsersOfEntityPropertyPageControl(HBGroup group, IHBUserCollection users)
        {
            _users = users;
            using (IHBUserCollection members = users.UsersOfGroup(group.Name))
            {
                _LoadItems(members);
            }
        }

        private void _LoadItems(IEnumerable users)
        {
            this.ImageList = new ImageList();
            this.ImageList.Images.Add(Resources.user);
            // No handler is attached yet, so these fill the list without counting as changes.
            foreach (HBUser user in users)
            {
                OnItemAdded(user.Name);
            }
        }

        protected override void OnItemEnumerate(List<SecuriteItems> items)
        {
            List<String> rest = new List<String>();
            foreach (HBUser user in _users)
            {
                if (Array.IndexOf(this.Items, user.Name) < 0)
                {
                    rest.Add(user.Name);
                }
            }
            items.Add(new SecuriteItems { Items = rest, Name = "Пользователи", ImageIndex = 0 });
        }
    }
}
