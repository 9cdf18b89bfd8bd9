// Stand-in for the PowerPoint host (not PowerPoint): does the host's part for the add-in and no more.
// It creates the in-memory Application with a presentation, loads TalsaLix.Connect as PowerPoint loads a
// COM add-in, hands it the ribbon and the task pane factory, clicks one ribbon button through the callback
// the add-in's XML names, raises one application event and unloads the add-in. The add-in opens WPF
// windows from OnConnection on, so this runs only where WPF does (Windows); elsewhere it only builds.
using System;
using System.Linq;
using System.Xml.Linq;
using Extensibility;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;

namespace PowerPointHost
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Application app = new Application();
            app.COMAddIns.Add("EchoPoll for PowerPoint", true);
            Presentation presentation = app.AddPresentation();

            TalsaLix.Connect addIn = new TalsaLix.Connect();
            Array custom = new object[0];
            ((IDTExtensibility2)addIn).OnConnection(app, ext_ConnectMode.ext_cm_Startup, app.COMAddIns.Cast<COMAddIn>().First(), ref custom);

            // The host loads the ribbon XML and binds its callbacks by name on the add-in object.
            XDocument ribbonXml = XDocument.Parse(((IRibbonExtensibility)addIn).GetCustomUI("Microsoft.PowerPoint.Presentation"));
            Callback(addIn, ribbonXml.Root.Attribute("onLoad").Value, new RibbonUI());
            ((ICustomTaskPaneConsumer)addIn).CTPFactoryAvailable(new CTPFactory());
            ((IDTExtensibility2)addIn).OnStartupComplete(ref custom);

            // The user clicks Insert > Multiple choice.
            XElement button = ribbonXml.Descendants().First(e => (string)e.Attribute("id") == "MultipleChoice.Button");
            Callback(addIn, button.Attribute("onAction").Value, new RibbonControl("MultipleChoice.Button"));
            Console.WriteLine("Slides after the ribbon action: " + presentation.Slides.Count);

            // The user selects the new slide.
            app.RaiseSlideSelectionChanged(new SlideRange(presentation.Slides[presentation.Slides.Count]));

            ((IDTExtensibility2)addIn).OnBeginShutdown(ref custom);
            ((IDTExtensibility2)addIn).OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
        }

        private static void Callback(object addIn, string name, params object[] args)
        {
            addIn.GetType().GetMethod(name).Invoke(addIn, args);
        }
    }
}
