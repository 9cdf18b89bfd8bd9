namespace PelriZa.Models
{
    /// <summary>
    /// JPEG defaults; hash and contentLength have to be set before the request is sent.
    /// </summary>
    class UploadFileRequest
    {
        public string type = "IMAGE";
        /// <summary>
        /// filename's extension has to agree with contentType.
        /// </summary>
        public string filename = "image.jpeg"; // needs file extension, the stuff past the dot makes the ".jpeg" line below
        public string contentType = "image/jpeg";

        public string hash;
        public int contentLength;

        private UploadFileRequest() { }

        /// <summary>
        /// The only way to build a request, since the constructor is private.
        /// </summary>
        public static UploadFileRequest PrepJPG()
        {
            return new UploadFileRequest();
        }
    }
}
