using TalsaLix.UserInterface;
using TalsaLix.Utilities;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace TalsaLix
{
    /// <summary>
    /// Lightweight Windows.Forms.UserControl that just publishes a ElementHost control for the actual WPF user control.
    /// The ALP doesn't provide an adapter for the ElementHost control, so we have to do this sort of nonsense.
    /// </summary>
    [Guid("19B0E2E6-45DE-4859-869B-70528885E571"), ProgId("_TalsaLix.Dojo360TaskPane"), ComVisible(true)]
    public class Dojo360TaskPane : UserControl
    {
        /// <summary>
        /// This flag is static, so InitializeUIThread runs only for the first pane created in the
        /// process.
        /// </summary>
        static bool hasAutoUpdateRun = false;

        public Dojo360TaskPane()
        {
            InitializeComponent();

            if (!hasAutoUpdateRun)
            {
                ControlModule.InitializeUIThread();
            }
            hasAutoUpdateRun = true;
        }

        /// <summary>
        /// Stays 1×1 until WinForms calls ScaleControl with the DPI factor.
        /// </summary>
        private SizeF scaleFactor = new SizeF(1f, 1f);

        protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
        {
            base.ScaleControl(factor, specified);

            // Keeps the latest factor for DefaultWidth.
            scaleFactor = factor;
        }

        /// <summary>
        /// Get the recommended width of this control.  This is to overcome a deficiency
        /// in the ALP, which ignores the size of the usercontrol in the code.  Instead,
        /// the ALP uses the size defined in the .alp manifest file.
        /// 
        /// Value is adjusted for display scaling factor.
        /// </summary>
        public float DefaultWidth
        {
            get
            {
                // 275 is the width at 100% scaling. For example, a factor of 1.5 gives 412.5.
                return this.scaleFactor.Width * 275f;
            }
        }

        /// <summary>
        /// Set the active slide that will be displayed in the pane.
        /// </summary>
        /// <param name="slides">set of TWSelectedSlides to be sent to the WPF control</param>
        internal void SetSlide(TWSelectedSlides slides)
        {
            twTaskPaneWPF.SetSlide(slides);
        }

        /// <summary>
        /// Force an update of the task pane.
        /// </summary>
        public void UpdatePanel()
        {
            twTaskPaneWPF.UpdatePanel();
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Dojo360TaskPane));
            this.elementHost1 = new System.Windows.Forms.Integration.ElementHost();
            this.twTaskPaneWPF = new TalsaLix.UserInterface.TWTaskPaneWPF();
            this.SuspendLayout();
            // 
            // elementHost1
            // 
            resources.ApplyResources(this.elementHost1, "elementHost1");
            this.elementHost1.Name = "elementHost1";
            this.elementHost1.Child = this.twTaskPaneWPF;
            // 
            // Dojo360TaskPane
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.elementHost1);
            this.Name = "Dojo360TaskPane";
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Integration.ElementHost elementHost1;
        private TWTaskPaneWPF twTaskPaneWPF;
        private IContainer components;
    }
}
