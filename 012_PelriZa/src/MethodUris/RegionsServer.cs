
/*
 * Holds one RequestData that reads /api/region with GET and version "06".
 */
namespace PelriZa.MethodUris
{
    public static class RegionsServer
    {
        public static RequestData getRegions = new RequestData("/api/region", "GET", "06");
    }
}
