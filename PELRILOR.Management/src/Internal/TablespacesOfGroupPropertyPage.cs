/*
 * A property page for choosing which tablespaces a group may use. The embedded control raises an
 * event whenever a tablespace is added or removed, and the page keeps net pending changes in two
 * lists. On apply it sends revokes first and grants second through a tablespace collection that
 * stays open for the page's lifetime and is disposed in OnDestroy.
 */
using System;
using System.Collections.Generic;

using Microsoft.ManagementConsole;

namespace PELRILOR.Management.Internal
{
	using Management.Controls;

	using ServerSideComponents.Connection;
	using ServerSideComponents.Security;

	internal sealed class TablespacesOfGroupPropertyPage : PropertyPage
	{
		private IHBTablespaceCollection _tablespaces;
		private string _group_name;

		private TablespaceOfEntityPropertyPageControl _control;

		/// <summary>
		/// Net changes since the last Apply: a name is in at most one of these lists, and a toggle
		/// back cancels its earlier entry.
		/// </summary>
		private List<string> _added_items = new List<string>();
		private List<string> _removed_items = new List<string>();


		public TablespacesOfGroupPropertyPage(HBGroup group, IHBConnection connection)
		{
			// The collection is shared with the control and used again in OnApply, so it must stay
			// open until OnDestroy.
			_tablespaces = connection.CreateHBTablespaceCollection();
			_group_name = group.Name;

			this.Title = "Базы данных";
			_control = new TablespaceOfEntityPropertyPageControl(group, _tablespaces);
			_control.Text = "Доступные базы данных:";
			this.Control = _control;

			_control.ItemAdded += new EventHandler<SecurityPageControlEventArgs>(_ItemAdded);
			_control.ItemRemoved += new EventHandler<SecurityPageControlEventArgs>(_ItemRemoved);
		}

		private void _ItemAdded(object sender, SecurityPageControlEventArgs e)
		{
			// For example, if "A" is removed and then added back, the first event puts it in
			// _removed_items and the second takes it out again, so nothing for "A" is sent.
			if (!_removed_items.Contains(e.Item))
				_added_items.Add(e.Item);
			else
				_removed_items.Remove(e.Item);

			this.Dirty = true;
		}

		private void _ItemRemoved(object sender, SecurityPageControlEventArgs e)
		{
			if (!_added_items.Contains(e.Item))
				_removed_items.Add(e.Item);
			else
				_added_items.Remove(e.Item);
			
			this.Dirty = true;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			if (_tablespaces != null)
				_tablespaces.Dispose();
		}

		protected override bool OnApply()
		{
			// When nothing has changed, this returns false without calling the server. OnOK checks
			// Dirty first so that an unchanged page can still close.
			if (this.Dirty)
			{
				try
				{
					// Revokes run before grants. If a call throws, the calls already made stay in
					// effect but the lists are not cleared, so the next Apply sends every pending
					// change again.
					foreach (string s in _removed_items)
						_tablespaces.RevokeTablespaceFromGroup(s, _group_name);

					foreach (string s in _added_items)
						_tablespaces.GrantTablespaceToGroup(s, _group_name);

					_removed_items.Clear();
					_added_items.Clear();
					return true;
				}
				catch (ServerSideComponents.HBException e)
				{
					((HBSnapIn)this.ParentSheet.SnapIn).ErrorMessageBox(e.Message);
					return false;
				}
			}
			else
				return false;
		}

		protected override bool OnOK()
		{
			// The sheet stays open when applying fails, so the changes can be sent again.
			return !this.Dirty || this.OnApply();
		}
	}
}
