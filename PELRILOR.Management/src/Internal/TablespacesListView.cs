/*
 * Shows the server's tablespaces as an MMC result list, one row per tablespace with its name and
 * data file path, and lets the user create, delete, refresh and open properties for them. The list
 * is filled when the view initializes and again after every create or delete. Actions carry an
 * enum tag that the two action handlers cast back and dispatch on. Every operation opens its own
 * tablespace collection from the snap-in's shared connection and disposes it when done. Server
 * errors of type HBException are shown in the snap-in's error box instead of being thrown.
 */
using System;

using Microsoft.ManagementConsole;

using System.Resources;

namespace PELRILOR.Management.Internal
{
	using ServerSideComponents;
	using ServerSideComponents.Connection;
	using ServerSideComponents.Security;

	using PELRILOR.Management.Forms;

	internal sealed class TablespacesListView : MmcListView
	{
		/// <summary>
		/// Each value is stored as an Action's Tag, and both action handlers cast Tag straight back
		/// to this enum, so every action this view adds must be tagged with one of these values.
		/// </summary>
		private enum _TablespacesListViewAction
		{
			CreateTablespace,
			DeleteTablespace,
			Refresh,
			Properties
		}

		private IHBConnection _connection;

		protected override void OnInitialize(AsyncStatus status)
		{
			base.OnInitialize(status);

			// A single connection from the snap-in is reused for every collection this view
			// creates. The console sets SnapIn only after it has constructed the view.
			_connection = ((HBSnapIn)this.SnapIn).Connection;

			// Column 0 shows each node's DisplayName, which holds the tablespace name. The added
			// column shows the node's first sub-item, which holds the data file path.
			this.Columns[0].Title = "База данных";
			this.Columns[0].SetWidth(200);
			this.Columns.Add(new MmcListViewColumn("Путь", 340));
			// Fills the list before any action exists, so the first load does not depend on the
			// actions pane.
			this._Refresh();

			ActionsPaneItems.Add(new Action("Новая база данных", "Создать новую базу данных", -1,
				_TablespacesListViewAction.CreateTablespace));
			ActionsPaneItems.Add(new ActionSeparator());
			ActionsPaneItems.Add(new Action("Обновить", "Обновить список баз данных", -1,
				_TablespacesListViewAction.Refresh));
		}

		protected override void OnSelectionChanged(SyncStatus status)
		{
			base.OnSelectionChanged(status);

			// With nothing selected, both the selection data and its actions are cleared, so no
			// delete or properties action stays offered for a node that is gone.
			if (this.SelectedNodes.Count == 0)
			{
				this.SelectionData.Clear();
				this.SelectionData.ActionsPaneItems.Clear();
				return;
			}

			// Only the first selected node is passed, with a flag for multi-selection, and delete
			// and properties later act only on SelectedNodes[0] even when several rows are
			// selected.
			this.SelectionData.Update(this.SelectedNodes[0], this.SelectedNodes.Count > 1, null, null);
			this.SelectionData.ActionsPaneItems.Clear();
			this.SelectionData.ActionsPaneItems.Add(new Action("Новая база данных", "Создать новую базу данных", -1,
				_TablespacesListViewAction.CreateTablespace));
			this.SelectionData.ActionsPaneItems.Add(new ActionSeparator());
			this.SelectionData.ActionsPaneItems.Add(new Action("Удалить", "Удалить базу данных", -1,
				_TablespacesListViewAction.DeleteTablespace));
			this.SelectionData.ActionsPaneItems.Add(new Action("Обновить", "Обновить список баз данных", -1,
				_TablespacesListViewAction.Refresh));
			this.SelectionData.ActionsPaneItems.Add(new ActionSeparator());
			this.SelectionData.ActionsPaneItems.Add(new Action("Свойства", "Свойства базы данных", -1,
					_TablespacesListViewAction.Properties));
		}

		protected override void OnAction(Action action, AsyncStatus status)
		{
			base.OnAction(action, status);

			// Only view-level actions reach here, and those carry only the create and refresh
			// tags, so any other tag falls to the default case and does nothing.
			switch ((_TablespacesListViewAction)action.Tag)
			{
				case _TablespacesListViewAction.CreateTablespace:
					this._CreateTablespace();
					break;
				case _TablespacesListViewAction.Refresh:
					this._Refresh();
					break;
				default:
					return;
			}
		}

		protected override void OnSelectionAction(Action action, AsyncStatus status)
		{
			base.OnSelectionAction(action, status);

			switch ((_TablespacesListViewAction)action.Tag)
			{
				case _TablespacesListViewAction.CreateTablespace:
					this._CreateTablespace();
					break;
				case _TablespacesListViewAction.DeleteTablespace:
					this._DeleteTablespace();
					break;
				case _TablespacesListViewAction.Properties:
					// Opening the sheet makes the console call OnAddPropertyPages, which builds
					// the pages for this same first node.
					this.SelectionData.ShowPropertySheet(string.Format("Свойства: {0}", this.SelectedNodes[0].DisplayName));
					break;
				case _TablespacesListViewAction.Refresh:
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
				// Each of the three pages gets the tablespace looked up by the selected node's
				// display name, and the users and groups pages also get the shared connection for
				// their own work.
				using (IHBTablespaceCollection tablespaces = _connection.CreateHBTablespaceCollection())
				{
					propertyPageCollection.Add(new TablespacePropertyPage(tablespaces[this.SelectedNodes[0].DisplayName]));
					propertyPageCollection.Add(new UsersOfTablespacePropertyPage(tablespaces[this.SelectedNodes[0].DisplayName], _connection));
					propertyPageCollection.Add(new GroupsOfTablespacePropertyPage(tablespaces[this.SelectedNodes[0].DisplayName], _connection));
				}
			}
			catch (HBException e)
			{
				((HBSnapIn)this.SnapIn).ErrorMessageBox(e.Message);
			}
		}

		private void _CreateTablespace()
		{
			CreateTablespace ui = new CreateTablespace();

			// The dialog is shown through the console so it is modal to MMC, and nothing is
			// created unless the user confirms with OK.
			if (this.SnapIn.Console.ShowDialog(ui) == System.Windows.Forms.DialogResult.OK)
			{
				try
				{
					using (IHBTablespaceCollection tablespaces = _connection.CreateHBTablespaceCollection())
					{
						tablespaces.AddTablespace(ui.TablespaceName, ui.DataFile);
						this._Refresh();
					}
				}
				catch (HBException e)
				{
					((HBSnapIn)this.SnapIn).ErrorMessageBox(e.Message);
				}
			}
		}

		private void _DeleteTablespace()
		{
			try
			{
				using (IHBTablespaceCollection tablespaces = _connection.CreateHBTablespaceCollection())
				{
					// The user is asked to confirm only after the collection has opened, so a
					// connection failure shows an error before any prompt. Answering No removes
					// nothing and leaves the list as it is.
					if (((HBSnapIn)this.SnapIn).InternalMessageBox(string.Format("Удалить базу данных \"{0}\" ?", this.SelectedNodes[0].DisplayName), ((HBSnapIn)this.SnapIn).DisplayName,
						System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
					{
						tablespaces.RemoveTablespace(this.SelectedNodes[0].DisplayName);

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
				using (IHBTablespaceCollection tablespaces = _connection.CreateHBTablespaceCollection())
				{
					// The old rows are cleared before the list is rebuilt, so repeated refreshes
					// add no duplicates. If enumeration throws partway, the rows added so far stay
					// and the error is shown.
					this.ResultNodes.Clear();

					ResultNode node;

					foreach (HBTablespace tablespace in tablespaces)
					{
						node = new ResultNode();
						node.DisplayName = tablespace.Name;
						node.SubItemDisplayNames.Add(tablespace.DataFile);
						node.ImageIndex = 2;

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
