
/*
 * Holds the RequestData templates Servers.RosterServer uses for courses and classes. In the class
 * paths, {0} takes the course id.
 */
namespace PelriZa.MethodUris
{
    public static class RosterServer
    {
        public static RequestData getClasses = new RequestData("/courses/{0}/classes", "GET", "04");
        public static RequestData createClass = new RequestData("/courses/{0}/classes", "POST", "02");
        public static RequestData getCourses = new RequestData("/courses", "GET", "11");
        public static RequestData createManualCourse = new RequestData("/courses/manual", "POST", "06");
    }
}
