using System;
using System.Windows.Forms;

namespace PELRILOR.Client.Common
{
  /// <summary>
  /// The base of a section's view. MainWindow puts one view into the tag of each section button;
  /// when the view is shown, its Toolbar is joined to the main window's tool strip panel and its
  /// Menu is merged into the main menu, and both are taken back when another view is shown.
  /// Either may be null.
  /// </summary>
  internal class HbControl: UserControl
  {
    private ToolStrip _toolbar;
    private MenuStrip _menu;

    public HbControl()
    {
    }

    /// <summary>
    /// The view's own tool strip. It is not one of the view's controls: MainWindow places it.
    /// </summary>
    public ToolStrip Toolbar
    {
      get { return this._toolbar; }
      protected set { this._toolbar=value; }
    }

    /// <summary>
    /// The view's own menu, whose items MainWindow merges into its main menu; the strip itself is
    /// hidden then.
    /// </summary>
    public MenuStrip Menu
    {
      get { return this._menu; }
      protected set { this._menu=value; }
    }

    /// <summary>
    /// Raised after the view has changed or reloaded data that the balances depend on; MainWindow
    /// rebuilds its status strip then.
    /// </summary>
    public event EventHandler DataChanged;

    protected void OnDataChanged()
    {
      if(this.DataChanged!=null) this.DataChanged(this,EventArgs.Empty);
    }

    protected override void Dispose(bool disposing)
    {
      if(disposing)
      {
        // The strips are not children of the view, so they are disposed here.
        if(this._toolbar!=null) this._toolbar.Dispose();
        if(this._menu!=null) this._menu.Dispose();
      }
      base.Dispose(disposing);
    }
  }
}
