/*
 * Plain data holder for an upload response's location, size, type, name and key.
 */
namespace PelriZa.Models
{
    class FileStackUploadResponse
    {
        public string url;
        public int size;
        public string type;
        public string filename;
        public string key;
    }
}
