using System;
using System.Collections.Generic;
using System.Windows.Forms;

using PELRILOR.Management.Properties;
using PELRILOR.ServerSideComponents.Security;

namespace PELRILOR.Management.Controls
{
    /// <summary>
    /// Lists the groups that a database is granted to and offers the other groups to add.
    /// </summary>
    internal sealed class GroupsOfEntityPropertyPageControl : SecurityPageControl
    {
        private IHBGroupCollection _groups;

        public GroupsOfEntityPropertyPageControl(HBTablespace tablespace, IHBGroupCollection groups)
        {
            _groups = groups;
            this.ImageList = new ImageList();
            this.ImageList.Images.Add(Resources.group);
            // No handler is attached yet, so these fill the list without counting as changes.
            using (IHBGroupCollection granted = groups.GroupsOfTablespace(tablespace.Name))
            {
                foreach (HBGroup group in granted)
                {
                    OnItemAdded(group.Name);
                }
            }
        }

        protected override void OnItemEnumerate(List<SecuriteItems> items)
        {
            List<String> rest = new List<String>();
            foreach (HBGroup group in _groups)
            {
                if (Array.IndexOf(this.Items, group.Name) < 0)
                {
                    rest.Add(group.Name);
                }
            }
            items.Add(new SecuriteItems { Items = rest, Name = "Группы", ImageIndex = 0 });
        }
    }
}
