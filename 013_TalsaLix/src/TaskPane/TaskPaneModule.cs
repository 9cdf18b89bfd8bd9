using Microsoft.Office.Core;

namespace TalsaLix.TaskPane
{
    /// <summary>
    /// The add-in's custom task pane: the host's factory (handed in by Connect), the pane and the
    /// settings control it shows.
    /// </summary>
    internal static class TaskPaneModule
    {
        public static ICTPFactory myCTPFactoryInst;
        public static CustomTaskPane customTaskPane;
        public static Dojo360TaskPane SettingsPane;

        /// <summary>
        /// Creates the settings pane through the host's factory, once. Building the pane's control
        /// runs ControlModule.InitializeUIThread on this, the UI, thread. It shows while signed in.
        /// </summary>
        public static void CreateTaskPane()
        {
            if ((myCTPFactoryInst == null) || (customTaskPane != null))
            {
                return;
            }
            customTaskPane = myCTPFactoryInst.CreateCTP("_TalsaLix.Dojo360TaskPane", ControlModule.AppName);
            SettingsPane = (Dojo360TaskPane)customTaskPane.ContentControl;
            customTaskPane.Width = (int)SettingsPane.DefaultWidth;
            customTaskPane.DockPosition = MsoCTPDockPosition.msoCTPDockPositionRight;
            customTaskPane.VisibleStateChange += pane => ControlModule.ribbon?.InvalidateControl("TaskPane.Button");
            customTaskPane.Visible = PelriZa.AuthenticationModule.MyAccount != null;
        }
    }
}
