// Stand-in of MMC 3.0: the console window. It loads a snap-in assembly, runs the snap-in's
// initialization wizard, shows the scope nodes as a tree, the selected node's list view in the
// middle and the actions pane on the right, and calls the view back as MMC does.
//   mono ManagementConsole.exe SNAPIN.dll
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Microsoft.ManagementConsole
{
    public sealed class ConsoleWindow : Form
    {
        public readonly TreeView Tree = new TreeView { Dock = DockStyle.Left, Width = 200, HideSelection = false };
        public readonly ListView List = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false };
        public readonly FlowLayoutPanel Actions = new FlowLayoutPanel { Dock = DockStyle.Right, Width = 210, FlowDirection = FlowDirection.TopDown, WrapContents = false, BorderStyle = BorderStyle.FixedSingle };

        private SnapIn _snapIn;
        private MmcListView _view;
        private int _shownVersion;
        private bool _filling;

        public ConsoleWindow()
        {
            Text = "Консоль управления";
            ClientSize = new Size(960, 480);
            Controls.Add(List);
            Controls.Add(new Splitter { Dock = DockStyle.Right });
            Controls.Add(Actions);
            Controls.Add(new Splitter { Dock = DockStyle.Left });
            Controls.Add(Tree);

            Tree.AfterSelect += (sender, e) => _ShowView((ScopeNode)e.Node.Tag);
            List.SelectedIndexChanged += (sender, e) => _SelectionChanged();
            FormClosed += (sender, e) =>
            {
                if (_snapIn != null)
                {
                    _snapIn.OnShutdown(new AsyncStatus());
                }
            };
        }

        public SnapIn SnapIn
        {
            get { return _snapIn; }
        }

        // Creates the snap-in class of the assembly (the one marked SnapInSettings) and runs its
        // initialization wizard; it is added to the tree only when the wizard returns true.
        public SnapIn AddSnapIn(Assembly assembly)
        {
            Type type = assembly.GetTypes().First(t => t.IsDefined(typeof(SnapInSettingsAttribute), false));
            SnapIn snapIn = (SnapIn)Activator.CreateInstance(type);
            snapIn.Console.Owner = this;
            if (!snapIn.OnShowInitializationWizard())
            {
                return null;
            }
            _snapIn = snapIn;
            Tree.ImageList = List.SmallImageList = snapIn.Images;
            // The tree is copied from the scope nodes only once, so children or names changed
            // later do not show, unlike MMC, which follows changes to the scope node collections.
            Tree.Nodes.Add(_TreeNode(snapIn.RootNode));
            Tree.ExpandAll();
            return snapIn;
        }

        private static TreeNode _TreeNode(ScopeNode scopeNode)
        {
            TreeNode node = new TreeNode(scopeNode.DisplayName, scopeNode.ImageIndex, scopeNode.SelectedImageIndex) { Tag = scopeNode };
            foreach (ScopeNode child in scopeNode.Children)
            {
                node.Nodes.Add(_TreeNode(child));
            }
            return node;
        }

        // A new view for each selection of a scope node, as MMC makes it.
        private void _ShowView(ScopeNode scopeNode)
        {
            _view = null;
            if (scopeNode.ViewDescriptions.Count > 0)
            {
                // Only the default view is taken, and it must be a list view; a form or HTML view
                // description, which MMC also shows, fails this cast.
                MmcListViewDescription description = (MmcListViewDescription)scopeNode.ViewDescriptions[scopeNode.ViewDescriptions.DefaultIndex];
                _view = (MmcListView)Activator.CreateInstance(description.ViewType, true);
                _view.SnapIn = _snapIn;
                _view.OnInitialize(new AsyncStatus());
            }
            _shownVersion = -1;
            _Show();
        }

        // Redraws what the view has changed: columns and result nodes, then the actions pane.
        private void _Show()
        {
            if (_view == null || _view.ResultNodes.Version != _shownVersion)
            {
                _filling = true;
                List.Clear();
                if (_view != null)
                {
                    foreach (MmcListViewColumn column in _view.Columns)
                    {
                        List.Columns.Add(column.Title, column.Width);
                    }
                    foreach (ResultNode node in _view.ResultNodes)
                    {
                        ListViewItem item = new ListViewItem(node.DisplayName, node.ImageIndex) { Tag = node };
                        item.SubItems.AddRange(node.SubItemDisplayNames.ToArray());
                        List.Items.Add(item);
                    }
                    _shownVersion = _view.ResultNodes.Version;
                }
                _filling = false;
                if (_view != null && _view.SelectedNodes.Count > 0)
                {
                    _SelectionChanged();
                    return;
                }
            }

            // The old items go once the click that may have come from one of them is over.
            Control[] old = Actions.Controls.Cast<Control>().ToArray();
            Actions.Controls.Clear();
            BeginInvoke((MethodInvoker)(() => Array.ForEach(old, item => item.Dispose())));
            if (_view == null)
            {
                return;
            }
            _AddActions(Tree.SelectedNode.Text, _view.ActionsPaneItems, _view.OnAction);
            if (_view.SelectionData.SelectionObject != null)
            {
                _AddActions(_view.SelectedNodes[0].DisplayName, _view.SelectionData.ActionsPaneItems, _view.OnSelectionAction);
            }
        }

        private void _AddActions(string title, ActionsPaneItemCollection items, Action<Action, AsyncStatus> call)
        {
            Actions.Controls.Add(new Label { Text = title, Font = new Font(Font, FontStyle.Bold), Width = 200, BackColor = SystemColors.ControlDark });
            foreach (ActionsPaneItem item in items)
            {
                Action action = item as Action;
                if (action == null)
                {
                    Actions.Controls.Add(new Label { BorderStyle = BorderStyle.Fixed3D, Height = 2, Width = 190 });
                    continue;
                }
                Button button = new Button { Text = action.DisplayName, Width = 190, FlatStyle = FlatStyle.Flat, TextAlign = ContentAlignment.MiddleLeft };
                button.FlatAppearance.BorderSize = 0;
                button.Click += (sender, e) =>
                {
                    call(action, new AsyncStatus());
                    _Show();
                };
                Actions.Controls.Add(button);
            }
        }

        private void _SelectionChanged()
        {
            if (_filling || _view == null)
            {
                return;
            }
            _view.SelectedNodes.Clear();
            foreach (ListViewItem item in List.SelectedItems)
            {
                _view.SelectedNodes.Add((ResultNode)item.Tag);
            }
            _view.OnSelectionChanged(new SyncStatus());
            _Show();
        }

        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                System.Console.Error.WriteLine("usage: mono ManagementConsole.exe SNAPIN.dll");
                return 2;
            }
            Application.EnableVisualStyles();
            ConsoleWindow window = new ConsoleWindow();
            // Loads the snap-in straight from the given file, whereas MMC adds only snap-ins
            // registered on the machine.
            Assembly assembly = Assembly.LoadFrom(Path.GetFullPath(args[0]));
            window.Shown += (sender, e) => window.AddSnapIn(assembly);
            Application.Run(window);
            return 0;
        }
    }
}
