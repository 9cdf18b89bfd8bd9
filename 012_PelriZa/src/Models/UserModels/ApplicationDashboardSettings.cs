/*
 * Two dashboard visibility flags nested in an organization's settings.
 */
namespace PelriZa.Models.UserModels
{
    public class ApplicationDashboardSettings
    {
        public bool showDojo;
        public bool showPointSolutions;
    }
}
