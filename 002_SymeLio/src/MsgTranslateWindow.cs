/*
 * Creates a hidden native window with no caption. Every message it receives goes first to the
 * given delegate, which may change it by reference, and then to default processing.
 */
using System.Windows.Forms;

namespace SymeLio
{
    public class MsgTranslateWindow : NativeWindow
    {
        private MsgTranslateWinPro winPro;
        public MsgTranslateWindow(MsgTranslateWinPro winPro)
        {
            this.winPro = winPro;
            CreateParams cp = new CreateParams();
            cp.Caption = string.Empty;
            this.CreateHandle(cp);
        }

        protected override void WndProc(ref Message m)
        {
            if (winPro != null)
                winPro(ref m);
            base.WndProc(ref m);
        }
    }
}
