using System;
using System.Collections.Generic;

using Microsoft.ManagementConsole;

namespace PELRILOR.Management.Internal
{
	using Management.Controls;

	using ServerSideComponents.Connection;
	using ServerSideComponents.Security;

	/// <summary>
	/// Property page listing the users that may access a database; changes are collected while
	/// editing and sent to the server only on apply.
	/// </summary>
	internal sealed class UsersOfTablespacePropertyPage : PropertyPage
	{
		private IHBTablespaceCollection _tablespaces;
		private IHBUserCollection _users;
		private string _tablespace_name;

		private UsersOfEntityPropertyPageControl _control;

		/// <summary>
		/// Net changes since the last Apply: a name is in at most one of these lists, and a toggle
		/// back cancels its earlier entry.
		/// </summary>
		private List<string> _added_items = new List<string>();
		private List<string> _removed_items = new List<string>();


		public UsersOfTablespacePropertyPage(HBTablespace tablespace, IHBConnection connection)
		{
			_tablespaces = connection.CreateHBTablespaceCollection();
			_users = connection.CreateHBUserCollection();
			_tablespace_name = tablespace.Name;

			this.Title = "Пользователи";
			_control = new UsersOfEntityPropertyPageControl(tablespace, _users);
			_control.Text = String.Format("Пользователи базы данных \"{0}\":", tablespace.Name);
			_control.Name = this.Title;
			this.Control = _control;

			_control.ItemAdded += new EventHandler<SecurityPageControlEventArgs>(_ItemAdded);
			_control.ItemRemoved += new EventHandler<SecurityPageControlEventArgs>(_ItemRemoved);
		}

		private void _ItemAdded(object sender, SecurityPageControlEventArgs e)
		{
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

			// Both collections are created in the constructor and owned by this page.
			if (_users != null)
				_users.Dispose();
			if (_tablespaces != null)
				_tablespaces.Dispose();
		}

		protected override bool OnApply()
		{
			if (this.Dirty)
			{
				try
				{
					// Revokes run before grants; if the server throws partway, the earlier calls
					// stay applied and the lists are kept.
					foreach (string s in _removed_items)
						_tablespaces.RevokeTablespaceFromUser(_tablespace_name, s);

					foreach (string s in _added_items)
						_tablespaces.GrantTablespaceToUser(_tablespace_name, s);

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
