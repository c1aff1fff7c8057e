// Stand-in of MMC 3.0 (Microsoft.ManagementConsole): the list view of a scope node, its result
// nodes, its selection and its actions, as the snap-in calls them. ConsoleWindow.cs shows them.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Forms;

namespace Microsoft.ManagementConsole
{
    public class MmcListView
    {
        public MmcListView()
        {
            Columns = new MmcListViewColumnCollection();
            Columns.Add(new MmcListViewColumn("Имя", 150));
            ResultNodes = new ResultNodeCollection();
            SelectedNodes = new ResultNodeCollection();
            ActionsPaneItems = new ActionsPaneItemCollection();
            SelectionData = new SelectionData(this);
        }

        // Set by the console once it has created the view, as under MMC: not yet in the view's
        // constructor, already in OnInitialize.
        public SnapIn SnapIn { get; internal set; }
        public MmcListViewColumnCollection Columns { get; private set; }
        public ResultNodeCollection ResultNodes { get; private set; }
        public ResultNodeCollection SelectedNodes { get; private set; }
        public ActionsPaneItemCollection ActionsPaneItems { get; private set; }
        public SelectionData SelectionData { get; private set; }

        protected internal virtual void OnInitialize(AsyncStatus status)
        {
        }

        protected internal virtual void OnSelectionChanged(SyncStatus status)
        {
        }

        protected internal virtual void OnAction(Action action, AsyncStatus status)
        {
        }

        protected internal virtual void OnSelectionAction(Action action, AsyncStatus status)
        {
        }

        protected internal virtual void OnAddPropertyPages(PropertyPageCollection propertyPageCollection)
        {
        }
    }

    public sealed class MmcListViewColumn
    {
        public MmcListViewColumn(string title, int width)
        {
            Title = title;
            Width = width;
        }

        public string Title { get; set; }
        internal int Width { get; private set; }

        public void SetWidth(int width)
        {
            Width = width;
        }
    }

    public sealed class MmcListViewColumnCollection : Collection<MmcListViewColumn>
    {
    }

    public class ResultNode
    {
        public ResultNode()
        {
            SubItemDisplayNames = new List<string>();
        }

        public string DisplayName { get; set; }
        public int ImageIndex { get; set; }
        public List<string> SubItemDisplayNames { get; private set; }
    }

    // Counts its changes, so the console redraws the list only when the view has changed it.
    public sealed class ResultNodeCollection : Collection<ResultNode>
    {
        internal int Version;

        protected override void InsertItem(int index, ResultNode item)
        {
            Version++;
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            Version++;
            base.RemoveItem(index);
        }

        protected override void SetItem(int index, ResultNode item)
        {
            Version++;
            base.SetItem(index, item);
        }

        protected override void ClearItems()
        {
            Version++;
            base.ClearItems();
        }
    }

    // What the view says about its selected result nodes: the object selected, its actions and
    // its property sheet.
    public sealed class SelectionData
    {
        private readonly MmcListView _view;

        internal SelectionData(MmcListView view)
        {
            _view = view;
            ActionsPaneItems = new ActionsPaneItemCollection();
        }

        public object SelectionObject { get; private set; }
        public bool MultiSelection { get; private set; }
        public ActionsPaneItemCollection ActionsPaneItems { get; private set; }

        /// <summary>
        /// nodeTypes and sharedData are dropped in this stub; under MMC they describe the selection
        /// to extension snap-ins.
        /// </summary>
        public void Update(object selectionObject, bool multiSelection, object nodeTypes, object sharedData)
        {
            SelectionObject = selectionObject;
            MultiSelection = multiSelection;
        }

        public void Clear()
        {
            SelectionObject = null;
            MultiSelection = false;
        }

        // Asks the view for its pages and shows them as the tabs of a property sheet.
        public void ShowPropertySheet(string title)
        {
            PropertySheet sheet = new PropertySheet(_view.SnapIn, title);
            PropertyPageCollection pages = new PropertyPageCollection(sheet);
            _view.OnAddPropertyPages(pages);
            if (pages.Count > 0)
            {
                new PropertySheetWindow(sheet, pages).Show(_view.SnapIn.Console.Owner);
            }
        }
    }

    public abstract class ActionsPaneItem
    {
    }

    public class Action : ActionsPaneItem
    {
        public Action(string displayName, string description, int imageIndex, object tag)
        {
            DisplayName = displayName;
            Description = description;
            ImageIndex = imageIndex;
            Tag = tag;
        }

        public string DisplayName { get; set; }
        public string Description { get; set; }
        public int ImageIndex { get; set; }
        public object Tag { get; set; }
    }

    public sealed class ActionSeparator : ActionsPaneItem
    {
    }

    public sealed class ActionsPaneItemCollection : Collection<ActionsPaneItem>
    {
    }
}
