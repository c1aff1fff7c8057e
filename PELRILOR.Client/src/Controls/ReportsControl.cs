using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using PELRILOR.Client.Common;
using PELRILOR.ServerSideComponents;
using PELRILOR.ServerSideComponents.Connection;
using PELRILOR.ServerSideComponents.Reports;

namespace PELRILOR.Client.Controls
{
  /// <summary>
  /// The reports section: a tree with one root a report provider (the five components as
  /// IHBReportProvider, GetReporter(null, null), that is the whole period). A node's children are
  /// asked from its reporter (GetReportNodes) when the node is first expanded, with the path of
  /// the node's segments below the root joined by '/'; a node's segment is its text before ':'
  /// ("Продукты: 1 250,00" gives "Продукты").
  /// </summary>
  internal sealed class ReportsControl: HbControl
  {
    // The text of the placeholder child that makes an unread node expandable.
    private const String _dummy_text="...";

    private readonly IHBConnection _hb_connect;
    private readonly List<IHBReporter> _reporters=new List<IHBReporter>();
    private TreeView _tree;
    private ToolStripButton _refresh_button;

    public ReportsControl(IHBConnection connection)
    {
      this._hb_connect=connection;
      this.InitializeComponent();
    }

    public TreeView Tree
    {
      get { return this._tree; }
    }

    /// <summary>
    /// The path that GetReportNodes takes for a node: the segments of the node and its parents
    /// below the root, root first; "" for a root.
    /// </summary>
    public static String GetNodePath(TreeNode node)
    {
      List<String> segments=new List<String>();
      for(TreeNode n=node;n.Parent!=null;n=n.Parent) segments.Insert(0,GetSegment(n.Text));
      return String.Join("/",segments.ToArray());
    }

    /// <summary>
    /// The text before the first ':', trimmed.
    /// </summary>
    public static String GetSegment(String text)
    {
      Int32 i=text.IndexOf(':');
      return (i<0?text:text.Substring(0,i)).Trim();
    }

    /// <summary>
    /// Builds the roots anew, one a provider, each with its children unread.
    /// </summary>
    public void RefreshData()
    {
      this._DisposeReporters();
      this._tree.BeginUpdate();
      this._tree.Nodes.Clear();
      try
      {
        foreach(IHBReportProvider provider in this._CreateProviders())
        {
          using(provider)
          {
            IHBReporter reporter=provider.GetReporter(null,null);
            this._reporters.Add(reporter);
            // A null path gives the reporter's own title.
            String[] title=reporter.GetReportNodes(null);
            TreeNode root=new TreeNode(title!=null&&title.Length>0?title[0]:provider.GetType().Name);
            root.Tag=reporter;
            root.Nodes.Add(_dummy_text);
            this._tree.Nodes.Add(root);
          }
        }
      }
      catch(Exception exc)
      {
        MessageBox.Show(exc.Message,Program.Logo,MessageBoxButtons.OK,MessageBoxIcon.Error);
      }
      finally
      {
        this._tree.EndUpdate();
      }
    }

    /// <summary>
    /// Reads the children of a node from its root's reporter, unless they are read already.
    /// </summary>
    public void ExpandNode(TreeNode node)
    {
      if(node.Nodes.Count!=1||node.Nodes[0].Tag!=null||node.Nodes[0].Text!=_dummy_text) return;
      TreeNode root=node;
      while(root.Parent!=null) root=root.Parent;
      try
      {
        String[] children=((IHBReporter)root.Tag).GetReportNodes(GetNodePath(node));
        this._tree.BeginUpdate();
        node.Nodes.Clear();
        foreach(String text in children)
        {
          TreeNode child=new TreeNode(text);
          child.Nodes.Add(_dummy_text);
          node.Nodes.Add(child);
        }
      }
      catch(Exception exc)
      {
        MessageBox.Show(exc.Message,Program.Logo,MessageBoxButtons.OK,MessageBoxIcon.Error);
      }
      finally
      {
        this._tree.EndUpdate();
      }
    }

    private IHBReportProvider[] _CreateProviders()
    {
      return new IHBReportProvider[]
      {
        (IHBReportProvider)this._hb_connect.CreateExpenses(),
        (IHBReportProvider)this._hb_connect.CreateProfits(),
        (IHBReportProvider)this._hb_connect.CreateCurrency(),
        (IHBReportProvider)this._hb_connect.CreateDeposits(),
        (IHBReportProvider)this._hb_connect.CreateLiabilities(),
      };
    }

    private void _DisposeReporters()
    {
      foreach(IHBReporter reporter in this._reporters) reporter.Dispose();
      this._reporters.Clear();
    }

    private void tree_BeforeExpand(object sender,TreeViewCancelEventArgs e)
    {
      this.ExpandNode(e.Node);
    }

    private void refresh_Click(object sender,EventArgs e)
    {
      this.RefreshData();
    }

    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);
      this.RefreshData();
    }

    protected override void Dispose(bool disposing)
    {
      if(disposing) this._DisposeReporters();
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this._tree=new TreeView();
      this._refresh_button=new ToolStripButton();
      this.Toolbar=new ToolStrip();
      this.SuspendLayout();
      //
      // _tree
      //
      this._tree.Dock=DockStyle.Fill;
      this._tree.HideSelection=false;
      this._tree.Name="_tree";
      this._tree.TabIndex=0;
      this._tree.BeforeExpand+=new TreeViewCancelEventHandler(this.tree_BeforeExpand);
      //
      // _refresh_button
      //
      this._refresh_button.DisplayStyle=ToolStripItemDisplayStyle.Text;
      this._refresh_button.Name="_refresh_button";
      this._refresh_button.Text="Обновить";
      this._refresh_button.Click+=new EventHandler(this.refresh_Click);
      //
      // Toolbar
      //
      this.Toolbar.Dock=DockStyle.None;
      this.Toolbar.Items.AddRange(new ToolStripItem[] {this._refresh_button});
      this.Toolbar.Name="toolbar_reports";
      this.Toolbar.Text="Отчеты";
      // Sized to its buttons now: Mono's tool strip panel places a joined strip by its size.
      this.Toolbar.Size=this.Toolbar.GetPreferredSize(Size.Empty);
      //
      // ReportsControl
      //
      this.Controls.Add(this._tree);
      this.Name="ReportsControl";
      this.Size=new Size(600,300);
      this.ResumeLayout(false);
    }
  }
}
