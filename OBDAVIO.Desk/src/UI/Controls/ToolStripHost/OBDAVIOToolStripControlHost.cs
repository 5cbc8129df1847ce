/*
 * Hosts any WinForms control as a ToolStrip item and returns it as its concrete type. When
 * Alignment is set to Right, an empty spring status label goes just before the item in its parent
 * strip, so the spacer takes up the free width and pushes the item right. Each instance tags its
 * spacer with its own GUID-suffixed tag, so a later set finds and removes only that spacer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace OBDAVIO.Desk.UI.Controls.ToolStripHost
{
    public class OBDAVIOToolStripControlHost<T>
        : ToolStripControlHost
        where T : Control
    {
        public T Control
        {
            get { return base.Control as T; }
        }

        string uniqueTagForAutoInsertedElements = "tagForAutoInsertedElements";
        public OBDAVIOToolStripControlHost(T c, string name)
            : base(c, name) 
        {
            uniqueTagForAutoInsertedElements = uniqueTagForAutoInsertedElements + "_" + Guid.NewGuid();
        }
        public new ToolStripItemAlignment Alignment
        {
            get { return base.Alignment; }
            set
            {
                if (this.Parent != null && this.Parent.Items != null)
                {
                    ToolStripItem itemToRemove = this.Parent.Items.OfType<ToolStripItem>().ToList()
                        .Find(itm => itm is ToolStripStatusLabel && (itm as ToolStripStatusLabel).Tag as string == uniqueTagForAutoInsertedElements);
                    if (itemToRemove != null) this.Parent.Items.Remove(itemToRemove);
                    if (value == ToolStripItemAlignment.Right)
                        this.Parent.Items.Insert(this.Parent.Items.IndexOf(this), new ToolStripStatusLabel(string.Empty) { Spring = true, Tag = uniqueTagForAutoInsertedElements });
                }
                // The base alignment is applied after the spacer changes. When the item has no
                // parent yet, only this line runs and no spacer is added.
                base.Alignment = value;
            }
        }
        
    }

}
