// Stand-in of MMC 3.0 (Microsoft.ManagementConsole): property pages and the property sheet that
// shows them as tabs, whose OK, Apply and Cancel call the pages' OnOK, OnApply and OnDestroy.
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Microsoft.ManagementConsole
{
    public class PropertyPage
    {
        private bool _dirty;

        internal event EventHandler DirtyChanged;

        public string Title { get; set; }
        public Control Control { get; set; }
        public PropertySheet ParentSheet { get; internal set; }

        // A dirty page turns the sheet's Apply button on.
        public bool Dirty
        {
            get { return _dirty; }
            set
            {
                _dirty = value;
                if (DirtyChanged != null)
                {
                    DirtyChanged(this, EventArgs.Empty);
                }
            }
        }

        protected internal virtual bool OnApply()
        {
            return true;
        }

        protected internal virtual bool OnOK()
        {
            return OnApply();
        }

        protected internal virtual void OnDestroy()
        {
        }
    }

    public sealed class PropertySheet
    {
        internal PropertySheet(SnapIn snapIn, string title)
        {
            SnapIn = snapIn;
            Title = title;
        }

        public SnapIn SnapIn { get; private set; }
        public string Title { get; private set; }
    }

    public sealed class PropertyPageCollection : Collection<PropertyPage>
    {
        private readonly PropertySheet _sheet;

        internal PropertyPageCollection(PropertySheet sheet)
        {
            _sheet = sheet;
        }

        protected override void InsertItem(int index, PropertyPage item)
        {
            item.ParentSheet = _sheet;
            base.InsertItem(index, item);
        }
    }

    // The property sheet window: one tab a page, OK, Cancel and Apply below.
    public sealed class PropertySheetWindow : Form
    {
        private readonly PropertyPage[] _pages;
        private readonly Button _apply = new Button { Text = "Применить", Enabled = false };

        internal PropertySheetWindow(PropertySheet sheet, PropertyPageCollection pages)
        {
            _pages = pages.ToArray();
            Text = sheet.Title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;

            TabControl tabs = new TabControl { Location = new Point(6, 6) };
            Size largest = new Size(300, 200);
            foreach (PropertyPage page in _pages)
            {
                TabPage tab = new TabPage(page.Title);
                if (page.Control != null)
                {
                    largest = new Size(Math.Max(largest.Width, page.Control.Width), Math.Max(largest.Height, page.Control.Height));
                    page.Control.Location = new Point(3, 3);
                    tab.Controls.Add(page.Control);
                }
                tabs.TabPages.Add(tab);
                page.DirtyChanged += (sender, e) => _apply.Enabled = _pages.Any(p => p.Dirty);
            }
            tabs.Size = new Size(largest.Width + 14, largest.Height + 32);
            Controls.Add(tabs);

            Button ok = new Button { Text = "OK" };
            Button cancel = new Button { Text = "Отмена" };
            int top = tabs.Bottom + 8;
            _apply.Location = new Point(tabs.Right - _apply.Width, top);
            cancel.Location = new Point(_apply.Left - cancel.Width - 6, top);
            ok.Location = new Point(cancel.Left - ok.Width - 6, top);
            Controls.AddRange(new Control[] { ok, cancel, _apply });
            ClientSize = new Size(tabs.Right + 6, top + ok.Height + 8);
            AcceptButton = ok;
            CancelButton = cancel;

            ok.Click += (sender, e) =>
            {
                if (_pages.Aggregate(true, (all, page) => page.OnOK() && all))
                {
                    Close();
                }
            };
            // Cancel only closes the window, and no page is asked, unlike MMC, which calls the
            // pages' OnQueryCancel and OnCancel.
            cancel.Click += (sender, e) => Close();
            _apply.Click += (sender, e) =>
            {
                foreach (PropertyPage page in _pages)
                {
                    if (page.OnApply())
                    {
                        page.Dirty = false;
                    }
                }
            };
            FormClosed += (sender, e) =>
            {
                foreach (PropertyPage page in _pages)
                {
                    page.OnDestroy();
                }
            };
        }
    }
}
