/*
 * Fills a security page with the databases already granted to one user or group and, when asked to
 * enumerate, offers each database in the full collection whose name is not yet listed. Each
 * constructor asks the full collection for the granted subset, loads its names through _LoadItems
 * and disposes that subset. The full collection is kept in _tablespaces for later enumeration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

using PELRILOR.Management.Properties;
using PELRILOR.ServerSideComponents.Security;

namespace PELRILOR.Management.Controls
{
    /// <summary>
    /// Lists the databases granted to a user or a group and offers the other databases to add.
    /// </summary>
    internal sealed class TablespaceOfEntityPropertyPageControl : SecurityPageControl
    {
        /// <summary>
        /// The full set of databases, read again each time OnItemEnumerate runs.
        /// </summary>
        private IHBTablespaceCollection _tablespaces;

        public TablespaceOfEntityPropertyPageControl(HBUser user, IHBTablespaceCollection tablespaces)
        {
            _tablespaces = tablespaces;
            using (IHBTablespaceCollection granted = tablespaces.TablespaceOfUser(user.Name))
            {
                _LoadItems(granted);
            }
        }

        public TablespaceOfEntityPropertyPageControl(HBGroup group, IHBTablespaceCollection tablespaces)
        {
            _tablespaces = tablespaces;
            using (IHBTablespaceCollection granted = tablespaces.TablespaceOfGroup(group.Name))
            {
                _LoadItems(granted);
            }
        }

        private void _LoadItems(IEnumerable tablespaces)
        {
            this.ImageList = new ImageList();
            this.ImageList.Images.Add(Resources.db);
            // No handler is attached yet, so these fill the list without counting as changes.
            foreach (HBTablespace tablespace in tablespaces)
            {
                OnItemAdded(tablespace.Name);
            }
        }

        protected override void OnItemEnumerate(List<SecuriteItems> items)
        {
            List<String> rest = new List<String>();
            foreach (HBTablespace tablespace in _tablespaces)
            {
                // Skips names already in Items, so a database granted at load or added since is
                // not offered twice.
                if (Array.IndexOf(this.Items, tablespace.Name) < 0)
                {
                    rest.Add(tablespace.Name);
                }
            }
            items.Add(new SecuriteItems { Items = rest, Name = "Базы данных", ImageIndex = 0 });
        }
    }
}
