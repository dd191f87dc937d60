// Stand-in for the WUL UI library's skinned controls (GPanel, GLabel, GButton, GImage): plain Windows Forms controls.
using System.Drawing;
using System.Windows.Forms;
using WUL.Engine;

namespace WUL.Ctrls
{
    public class GPanel : Panel
    {
        public Control.ControlCollection GControls => Controls;

        /// <summary>A child added later lies above the earlier ones, and docks after them.</summary>
        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            Controls.SetChildIndex(e.Control, 0);
        }
    }

    public class GLabel : Label
    {
        private bool autoHeight;

        public bool DockWithMargin { get; set; }

        /// <summary>Keeps the width and grows the height to fit the wrapped text.</summary>
        public bool AutoHeight
        {
            get { return autoHeight; }
            set { autoHeight = value; FitHeight(); }
        }

        protected override void OnTextChanged(System.EventArgs e)
        {
            base.OnTextChanged(e);
            FitHeight();
        }

        private void FitHeight()
        {
            if (autoHeight && Width > 0)
            {
                Height = TextRenderer.MeasureText(Text, Font, new Size(Width, 0), TextFormatFlags.WordBreak).Height;
            }
        }
    }

    public class GButton : Button
    {
        private string backgroundSkin;

        public bool DockWithMargin { get; set; }

        /// <summary>Skin image name; a missing image leaves the plain button.</summary>
        public string BackgroundSkin
        {
            get { return backgroundSkin; }
            set { backgroundSkin = value; BackgroundImage = SkinEngine.GetImage(value); }
        }
    }

    public class GImage : PictureBox
    {
        private string skinName;

        /// <summary>Skin image name; a missing image leaves the control blank.</summary>
        public string SkinName
        {
            get { return skinName; }
            set { skinName = value; Image = SkinEngine.GetImage(value); SizeMode = PictureBoxSizeMode.CenterImage; }
        }
    }

    /// <summary>Stand-in for the browser-emulation settings: the embedded browser here renders no HTML.</summary>
    public static class WebBrowserHelper
    {
        public static int GetBrowserVersion()
        {
            return 11;
        }

        public static void SetWebBrowserFeatures(int version)
        {
            System.Diagnostics.Trace.WriteLine("WebBrowserFeatures: " + version);
        }
    }
}
