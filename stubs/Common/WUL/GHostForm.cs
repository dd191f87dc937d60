// Stand-in for the WUL UI library's skinned window (WUL.Ctrls.GHostForm and its WUL.Forms helpers): a plain Form.
using System;
using System.Drawing;
using System.Windows.Forms;
using WUL.Engine;
using WUL.Forms;

namespace WUL.Forms
{
    public enum WindowAnimateType
    {
        None
    }

    public class WindowTransition
    {
        public WindowAnimateType AnimateType { get; set; }
    }

    public class ShowWindowEventArgs : EventArgs
    {
        public ShowWindowEventArgs(bool show)
        {
            Show = show;
        }

        public bool Show { get; }
    }
}

namespace WUL.Ctrls
{
    public class GHostForm : Form
    {
        public Control.ControlCollection GControls => Controls;

        public string SkinName { get; set; }

        public bool FullSkin { get; set; }

        public bool SmoothScroll { get; set; }

        public WindowTransition AppearTransition { get; } = new WindowTransition();

        /// <summary>A child added later lies above the earlier ones, and docks after them.</summary>
        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            Controls.SetChildIndex(e.Control, 0);
        }

        protected override void OnLoad(EventArgs e)
        {
            OnLoadLanguage(e);
            base.OnLoad(e);
        }

        /// <summary>Called once when the window loads: applies the current language.</summary>
        protected virtual void OnLoadLanguage(EventArgs e)
        {
            OnLanguageChanged(e);
        }

        protected virtual void OnLanguageChanged(EventArgs args)
        {
        }

        /// <summary>Called each time the window is shown, after its start position is applied.</summary>
        protected virtual void OnShowWindow(ShowWindowEventArgs args)
        {
        }

        protected override void SetVisibleCore(bool value)
        {
            bool showing = value && !Visible;
            base.SetVisibleCore(value);
            if (showing)
            {
                OnShowWindow(new ShowWindowEventArgs(true));
            }
        }

        /// <summary>Reapplies the loaded skin images to every control.</summary>
        protected virtual void OnSkinChanged()
        {
            SkinEngine.Apply(this);
            Invalidate(true);
        }

        /// <summary>The client rectangle grown by the frame: (0, 0, 400, 600) gives (0, 0, 402, 630) with 1-pixel borders and a 30-pixel caption.</summary>
        public Rectangle ClientToWindow(Rectangle client)
        {
            return new Rectangle(client.Location, client.Size + (Size - ClientSize));
        }

        /// <summary>BeginInvoke that does nothing once the window is gone.</summary>
        public bool SafeBeginInvoke(Delegate method, params object[] args)
        {
            if (IsDisposed || !IsHandleCreated)
            {
                return false;
            }
            try
            {
                BeginInvoke(method, args);
                return true;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }
    }
}
