/*
 * Provides a reusable page body with a caption label, a list of names and Add/Remove buttons, and
 * raises ItemAdded and ItemRemoved so a property page can track membership changes. Add opens a
 * SecurityObjectList dialog filled with whatever groups OnItemEnumerate supplies, and each checked
 * name not yet in the list goes through OnItemAdded. Remove passes the first selected item's text
 * to OnItemRemoved. Both virtual methods change the list before raising the event, so handlers see
 * the list already updated.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using PELRILOR.Management.Forms;

namespace PELRILOR.Management.Controls
{
    internal sealed class SecurityPageControlEventArgs : EventArgs
    {
        private String _item;

        public SecurityPageControlEventArgs(String item)
        {
            _item = item;
        }

        public String Item
        {
            get
            {
                return _item;
            }
        }
    }

	internal class SecurityPageControl : UserControl
	{
		private Button removeButton;
		private Button addButton;
        private Label label1;
        private ListView listView1;

        public SecurityPageControl()
        {
            InitializeComponent();
            // Clears the designer's placeholder caption; the Text override writes to label1, so
            // this has to follow InitializeComponent.
            this.Text = String.Empty;
        }

        public event EventHandler<SecurityPageControlEventArgs> ItemAdded;
        public event EventHandler<SecurityPageControlEventArgs> ItemRemoved;

        private void InitializeComponent()
        {
            this.removeButton = new System.Windows.Forms.Button();
            this.addButton = new System.Windows.Forms.Button();
            this.listView1 = new System.Windows.Forms.ListView();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // removeButton
            // 
            this.removeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.removeButton.Enabled = false;
            this.removeButton.Location = new System.Drawing.Point(322, 344);
            this.removeButton.Name = "removeButton";
            this.removeButton.Size = new System.Drawing.Size(75, 23);
            this.removeButton.TabIndex = 1;
            this.removeButton.Text = "Удалить";
            this.removeButton.UseVisualStyleBackColor = true;
            this.removeButton.Click += new System.EventHandler(this.removeButton_Click);
            // 
            // addButton
            // 
            this.addButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.addButton.Location = new System.Drawing.Point(241, 344);
            this.addButton.Name = "addButton";
            this.addButton.Size = new System.Drawing.Size(75, 23);
            this.addButton.TabIndex = 2;
            this.addButton.Text = "Добавить";
            this.addButton.UseVisualStyleBackColor = true;
            this.addButton.Click += new System.EventHandler(this.addButton_Click);
            // 
            // listView1
            // 
            this.listView1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.listView1.Location = new System.Drawing.Point(3, 31);
            this.listView1.Name = "listView1";
            this.listView1.Size = new System.Drawing.Size(394, 307);
            this.listView1.TabIndex = 3;
            this.listView1.UseCompatibleStateImageBehavior = false;
            this.listView1.View = System.Windows.Forms.View.List;
            this.listView1.SelectedIndexChanged += new System.EventHandler(this.listView1_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(35, 13);
            this.label1.TabIndex = 4;
            this.label1.Text = "label1";
            // 
            // SecurityPageControl
            // 
            this.Controls.Add(this.label1);
            this.Controls.Add(this.listView1);
            this.Controls.Add(this.addButton);
            this.Controls.Add(this.removeButton);
            this.Name = "SecurityPageControl";
            this.Size = new System.Drawing.Size(400, 370);
            this.ResumeLayout(false);
            this.PerformLayout();

		}

        protected virtual void OnItemAdded(String item)
        {
            // The name serves as both key and text, which the ContainsKey check in addButton_Click
            // and RemoveByKey in OnItemRemoved rely on; image index 0 of SmallImageList is shown.
            listView1.Items.Add(item, item, 0);
            if (ItemAdded != null)
            {
                ItemAdded(this, new SecurityPageControlEventArgs(item));
            }
        }

        protected virtual void OnItemRemoved(String item)
        {
            // Removes by key; a name that is not present leaves the list unchanged, but the event
            // is still raised.
            listView1.Items.RemoveByKey(item);
            if (ItemRemoved != null)
            {
                ItemRemoved(this, new SecurityPageControlEventArgs(item));
            }
        }

        public override String Text
        {
            get
            {
                return label1.Text;
            }
            set
            {
                label1.Text = value;
            }
        }

        /// <summary>
        /// Builds a fresh array of item texts in list order on every read; an empty list gives an
        /// empty array.
        /// </summary>
        public String[] Items
        {
            get
            {
                List<string> texts = new List<string>();
                for (Int32 i = 0; i < listView1.Items.Count; i++)
                {
                    texts.Add(listView1.Items[i].Text);
                }
                return texts.ToArray();
            }
        }

        public ImageList ImageList
        {
            get
            {
                return listView1.SmallImageList;
            }
            set
            {
                listView1.SmallImageList = value;
            }
        }

        /// <summary>
        /// One group of candidates for the add dialog: the objects to list, a group name and the
        /// image index shown for them.
        /// </summary>
        protected struct SecuriteItems
        {
            public System.Collections.IEnumerable Items
            {
                get;
                set;
            }
            public String Name
            {
                get;
                set;
            }
            public Int32 ImageIndex
            {
                get;
                set;
            }
        }

        /// <summary>
        /// The base version adds nothing, so the add dialog starts empty unless an override fills
        /// the list.
        /// </summary>
        protected virtual void OnItemEnumerate(List<SecuriteItems> items)
        {
        }

        private void listView1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Remove is usable only while something is selected, and it starts out disabled.
            removeButton.Enabled = (listView1.SelectedItems.Count > 0);
        }

        private void addButton_Click(object sender, EventArgs e)
        {
            var list = new SecurityObjectList();
            list.ImageList = listView1.SmallImageList;

            List<SecuriteItems> items = new List<SecuriteItems>();
            OnItemEnumerate(items);
            foreach (SecuriteItems item in items)
            {
                list.LoadItems(item.Items, item.ImageIndex, item.Name);
            }

            if (list.ShowDialog() == DialogResult.OK)
            {
                foreach (String name in list.CheckedItems)
                {
                    // A checked name already in the list is not added again; the warning uses the
                    // control's Name as its caption.
                    if (!listView1.Items.ContainsKey(name))
                    {
                        OnItemAdded(name);
                    }
                    else
                    {
                        MessageBox.Show(String.Format("Элемент \"{0}\" уже присутствует в списке", name), this.Name, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }
            }
            list.Dispose();
        }

        private void removeButton_Click(object sender, EventArgs e)
        {
            // Only the first selected item is removed per click.
            if (listView1.SelectedItems.Count > 0)
            {
                OnItemRemoved(listView1.SelectedItems[0].Text);
            }
        }
	}
}
