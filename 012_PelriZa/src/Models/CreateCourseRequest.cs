/*
 * Body for RosterServer.CreateManualCourse: the course name plus a fixed product type default.
 */
using Newtonsoft.Json;

namespace PelriZa.Models
{
    class CreateCourseRequest
    {
        public string name;
        public string pollingProductType = "VESPA";
    }
}
