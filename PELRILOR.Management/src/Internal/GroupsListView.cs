/*
 * MMC result view of the server's user groups. OnInitialize takes the snap-in's connection and
 * fills the list. Each later action opens a fresh group collection from that connection, disposes
 * it when done and rebuilds the list through _Refresh. A group's display name is its only key for
 * delete and property lookups. Actions carry a _GroupsListViewAction in their Tag, and server
 * errors arrive as HBException and are shown in a message box.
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
	/// Result view listing groups by name, with create, delete, refresh and properties actions.
	/// </summary>
	internal sealed class GroupsListView : MmcListView
	{
		/// <summary>
		/// Stored in each Action's Tag, and both action handlers cast the Tag back to this type, so
		/// every Action added here must carry one of these values.
		/// </summary>
		private enum _GroupsListViewAction
		{
			CreateGroup,
			DeleteGroup,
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

			this.Columns[0].Title = "Группа";
			this.Columns[0].SetWidth(200);
			this._Refresh();

			ActionsPaneItems.Add(new Action("Новая группа", "Создать новую группу", -1,
				_GroupsListViewAction.CreateGroup));
			ActionsPaneItems.Add(new ActionSeparator());
			ActionsPaneItems.Add(new Action("Обновить", "Обновить список групп", -1,
				_GroupsListViewAction.Refresh));
		}

		protected override void OnSelectionChanged(SyncStatus status)
		{
			base.OnSelectionChanged(status);

			// With nothing selected, the selection actions are dropped, leaving only the
			// view-level create and refresh.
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
			this.SelectionData.ActionsPaneItems.Add(new Action("Новая группа", "Создать новую группу", -1,
				_GroupsListViewAction.CreateGroup));
			this.SelectionData.ActionsPaneItems.Add(new ActionSeparator());
			this.SelectionData.ActionsPaneItems.Add(new Action("Удалить", "Удалить группу", -1,
				_GroupsListViewAction.DeleteGroup));
			this.SelectionData.ActionsPaneItems.Add(new Action("Обновить", "Обновить список групп", -1,
				_GroupsListViewAction.Refresh));
			this.SelectionData.ActionsPaneItems.Add(new ActionSeparator());
			this.SelectionData.ActionsPaneItems.Add(new Action("Свойства", "Свойства группы", -1,
					_GroupsListViewAction.Properties));
		}

		protected override void OnAction(Action action, AsyncStatus status)
		{
			base.OnAction(action, status);

			switch ((_GroupsListViewAction)action.Tag)
			{
				case _GroupsListViewAction.CreateGroup:
					this._CreateGroup();
					break;
				case _GroupsListViewAction.Refresh:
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

			switch ((_GroupsListViewAction)action.Tag)
			{
				case _GroupsListViewAction.CreateGroup:
					this._CreateGroup();
					break;
				case _GroupsListViewAction.DeleteGroup:
					this._DeleteGroup();
					break;
				case _GroupsListViewAction.Properties:
					// The console answers this by calling OnAddPropertyPages for the current
					// selection.
					this.SelectionData.ShowPropertySheet(string.Format("Свойства: {0}", this.SelectedNodes[0].DisplayName));
					break;
				case _GroupsListViewAction.Refresh:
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
				// If a lookup or page constructor throws HBException partway, the pages added
				// before it stay in the collection while the error is shown.
				using (IHBGroupCollection groups = _connection.CreateHBGroupCollection())
				{
					propertyPageCollection.Add(new GroupPropertyPage(groups[this.SelectedNodes[0].DisplayName]));
					propertyPageCollection.Add(new UsersOfGroupPropertyPage(groups[this.SelectedNodes[0].DisplayName], _connection));
					propertyPageCollection.Add(new TablespacesOfGroupPropertyPage(groups[this.SelectedNodes[0].DisplayName], _connection));
				}
			}
			catch (HBException e)
			{
				((HBSnapIn)this.SnapIn).ErrorMessageBox(e.Message);
			}
		}

		private void _CreateGroup()
		{
			CreateGroup ui = new CreateGroup();

			if (this.SnapIn.Console.ShowDialog(ui) == System.Windows.Forms.DialogResult.OK)
			{
				try
				{
					using (IHBGroupCollection groups = _connection.CreateHBGroupCollection())
					{
						// The refresh runs only after AddGroup returns; if AddGroup throws, the
						// list is left as it was.
						groups.AddGroup(ui.GroupName);
						this._Refresh();
					}
				}
				catch (HBException e)
				{
					((HBSnapIn)this.SnapIn).ErrorMessageBox(e.Message);
				}
			}
		}

		private void _DeleteGroup()
		{
			try
			{
				using (IHBGroupCollection groups = _connection.CreateHBGroupCollection())
				{
					// The collection is opened before the question, so a connection error shows
					// before any confirmation; answering No removes nothing.
					if (((HBSnapIn)this.SnapIn).InternalMessageBox(string.Format("Удалить группу \"{0}\" ?", this.SelectedNodes[0].DisplayName), ((HBSnapIn)this.SnapIn).DisplayName,
						System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
					{
						groups.RemoveGroup(this.SelectedNodes[0].DisplayName);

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
				using (IHBGroupCollection groups = _connection.CreateHBGroupCollection())
				{
					// Nodes are cleared before enumeration, so an HBException midway leaves the
					// list empty or partly filled.
					this.ResultNodes.Clear();

					ResultNode node;

					foreach (HBGroup group in groups)
					{
						node = new ResultNode();
						node.DisplayName = group.Name;
						node.ImageIndex = 4;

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
