/*
 * MMC result view of the server's users, built like the group view. OnInitialize takes the
 * snap-in's connection and fills the list. Each action opens a fresh user collection, disposes it
 * when done and rebuilds the list through _Refresh. A user's display name is its only key for
 * delete and property lookups. Actions carry a _UsersListViewAction in their Tag, and HBException
 * errors are shown in a message box.
 */
using System;

using Microsoft.ManagementConsole;

namespace PELRILOR.Management.Internal
{
	using ServerSideComponents;
	using ServerSideComponents.Connection;
	using ServerSideComponents.Security;

	using PELRILOR.Management.Forms;

	/// <summary>
	/// Result view listing users by name, with create, delete, refresh and properties actions.
	/// </summary>
	internal sealed class UsersListView : MmcListView
	{
		/// <summary>
		/// Stored in each Action's Tag, and both action handlers cast the Tag back to this type, so
		/// every Action added here must carry one of these values.
		/// </summary>
		private enum _UsersListViewAction
		{
			CreateUser,
			DeleteUser,
			Refresh,
			Properties
		}

		/// <summary>
		/// Set in OnInitialize; the other handlers read it with no null check, so they rely on
		/// initialization having run first.
		/// </summary>
		private IHBConnection _connection;

		protected override void OnInitialize(AsyncStatus status)
		{
			base.OnInitialize(status);
			_connection = ((HBSnapIn)this.SnapIn).Connection;

			this.Columns[0].Title = "Пользователь";
			this.Columns[0].SetWidth(200);
			this._Refresh();

			ActionsPaneItems.Add(new Action("Новый пользователь", "Создать нового пользователя", -1,
				_UsersListViewAction.CreateUser));
			ActionsPaneItems.Add(new ActionSeparator());
			ActionsPaneItems.Add(new Action("Обновить", "Обновить список пользователей", -1,
				_UsersListViewAction.Refresh));
		}

		protected override void OnSelectionChanged(SyncStatus status)
		{
			base.OnSelectionChanged(status);

			if (this.SelectedNodes.Count == 0)
			{
				this.SelectionData.Clear();
				this.SelectionData.ActionsPaneItems.Clear();
				return;
			}

			// Only the first selected node feeds the selection data; with several selected, delete
			// and properties still act on SelectedNodes[0] alone.
			this.SelectionData.Update(this.SelectedNodes[0], this.SelectedNodes.Count > 1, null, null);
			this.SelectionData.ActionsPaneItems.Clear();
			this.SelectionData.ActionsPaneItems.Add(new Action("Новый пользователь", "Создать нового пользователя", -1,
				_UsersListViewAction.CreateUser));
			this.SelectionData.ActionsPaneItems.Add(new ActionSeparator());
			this.SelectionData.ActionsPaneItems.Add(new Action("Удалить", "Удалить пользователя", -1,
				_UsersListViewAction.DeleteUser));
			this.SelectionData.ActionsPaneItems.Add(new Action("Обновить", "Обновить список пользователей", -1,
				_UsersListViewAction.Refresh));
			this.SelectionData.ActionsPaneItems.Add(new ActionSeparator());
			this.SelectionData.ActionsPaneItems.Add(new Action("Свойства", "Свойства пользователя", -1,
					_UsersListViewAction.Properties));
		}

		protected override void OnAction(Action action, AsyncStatus status)
		{
			base.OnAction(action, status);

			switch ((_UsersListViewAction)action.Tag)
			{
				case _UsersListViewAction.CreateUser:
					this._CreateUser();
					break;
				case _UsersListViewAction.Refresh:
					this._Refresh();
					break;
				// Delete and Properties are offered only in the selection pane, so any other tag
				// here is ignored.
				default:
					return;
			}
		}

		protected override void OnSelectionAction(Action action, AsyncStatus status)
		{
			base.OnSelectionAction(action, status);

			switch ((_UsersListViewAction)action.Tag)
			{
				case _UsersListViewAction.CreateUser:
					this._CreateUser();
					break;
				case _UsersListViewAction.DeleteUser:
					this._DeleteUser();
					break;
				case _UsersListViewAction.Properties:
					// The console answers this by calling OnAddPropertyPages for the current
					// selection.
					this.SelectionData.ShowPropertySheet(string.Format("Свойства: {0}", this.SelectedNodes[0].DisplayName));
					break;
				case _UsersListViewAction.Refresh:
					this._Refresh();
					break;
			}
		}

		protected override void OnAddPropertyPages(PropertyPageCollection propertyPageCollection)
		{
			base.OnAddPropertyPages(propertyPageCollection);

			if (this.SelectedNodes.Count == 0)
			{
				((HBSnapIn)this.SnapIn).ErrorMessageBox("there should be at least one selection");
				return;
			}

			try
			{
				using (IHBUserCollection users = _connection.CreateHBUserCollection())
				{
					// Only one page is built, for the user's databases; if the lookup by name
					// throws HBException, no page is added and the error is shown.
					propertyPageCollection.Add(new TablespacesOfUserPropertyPage(users[this.SelectedNodes[0].DisplayName], _connection));
				}
			}
			catch (HBException e)
			{
				((HBSnapIn)this.SnapIn).ErrorMessageBox(e.Message);
			}
		}

		private void _CreateUser()
		{
			// The string becomes the dialog's caption. Its OK button stays disabled for an empty
			// or whitespace-only name.
			Login ui = new Login("Новый пользователь");

			if (this.SnapIn.Console.ShowDialog(ui) == System.Windows.Forms.DialogResult.OK)
			{
				try
				{
					using (IHBUserCollection users = _connection.CreateHBUserCollection())
					{
						// The name arrives trimmed and the password as typed; on HBException the
						// list is not refreshed.
						users.AddUser(ui.User, ui.Password);
						this._Refresh();
					}
				}
				catch (HBException e)
				{
					((HBSnapIn)this.SnapIn).ErrorMessageBox(e.Message);
				}
			}
		}

		private void _DeleteUser()
		{
			try
			{
				using (IHBUserCollection users = _connection.CreateHBUserCollection())
				{
					// The collection is opened before the question, so a connection error shows
					// before any confirmation; answering No removes nothing.
					if (((HBSnapIn)this.SnapIn).InternalMessageBox(string.Format("Удалить пользователя \"{0}\" ?", this.SelectedNodes[0].DisplayName), ((HBSnapIn)this.SnapIn).DisplayName,
						System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
					{
						users.RemoveUser(this.SelectedNodes[0].DisplayName);

						this._Refresh();
					}
				}
			}
			catch (HBException e)
			{
				((HBSnapIn)this.SnapIn).ErrorMessageBox(e.Message);
			}
		}

		private void _Refresh()
		{
			try
			{
				using (IHBUserCollection users = _connection.CreateHBUserCollection())
				{
					// Nodes are cleared before enumeration, so an HBException midway leaves the
					// list empty or partly filled.
					this.ResultNodes.Clear();

					ResultNode node;

					foreach (HBUser user in users)
					{
						node = new ResultNode();
						node.DisplayName = user.Name;
						node.ImageIndex = 3;

						this.ResultNodes.Add(node);
					}
				}
			}
			catch (HBException e)
			{
				((HBSnapIn)this.SnapIn).ErrorMessageBox(e.Message);
			}
		}
	}
}
