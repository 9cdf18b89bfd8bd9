/*
 * Holds the file id plus the upload and download URLs returned for a file.
 */
namespace PelriZa.Models
{
    class UploadFileResponse
    {
        public string fileId;
        public string uploadUrl;
        public string downloadUrl;
    }
}
