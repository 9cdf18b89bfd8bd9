/*
 * A TextBox that shows cue text by sending a window message through user32's SendMessage. The
 * message needs a native handle, so setting Cue before the handle exists only stores the value,
 * and OnHandleCreated sends it once a handle is made, each time one is created.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace RenriBex
{
    public class CueTextBox : TextBox
    {
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg,
           IntPtr wp, string lp);

        private string mCue;

        [System.ComponentModel.Localizable(true)]
        public string Cue
        {
            get
            {
                return mCue;
            }
            set
            {
                mCue = value;
                updateCue();
            }
        }

        private void updateCue()
        {
            // A null Cue sends nothing, so any cue text sent earlier stays on the control.
            if (this.IsHandleCreated && mCue != null)
            {
                SendMessage(this.Handle, 0x1501, (IntPtr)1, mCue);
            }
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            updateCue();
        }
    }
}
