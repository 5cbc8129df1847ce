/*
 * Base form that keeps the mode it was opened with and turns window-state changes into two virtual
 * hooks. OnSizeChanged compares the new state with the last one seen, calling OnSizeMaximized on
 * entering Maximized and OnSizeRestored only when going from Maximized back to Normal.
 */
using System;
using System.Windows.Forms;
using OBDAVIO.Desk.Code.Enums;

namespace OBDAVIO.Desk.UI.Forms
{
    /// <summary>
    /// Base delle form: tiene la modalità di apertura e notifica massimizzazione e ripristino.
    /// </summary>
    public class FormBase : Form
    {
        private FormWindowState lastWindowState = FormWindowState.Normal;

        public CMDGUIFormMode Mode { get; private set; }

        public FormBase()
        {
        }

        public FormBase(CMDGUIFormMode mode)
        {
            Mode = mode;
        }

        public virtual void OnSizeMaximized(object sender, EventArgs e)
        {
        }

        public virtual void OnSizeRestored(object sender, EventArgs e)
        {
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            if (WindowState == lastWindowState) return;

            if (WindowState == FormWindowState.Maximized) OnSizeMaximized(this, e);
            else if (WindowState == FormWindowState.Normal && lastWindowState == FormWindowState.Maximized) OnSizeRestored(this, e);
            lastWindowState = WindowState;
        }
    }
}
