/*
 * Uploads JPEG image data in two ways. FileStackUpload posts the bytes directly to the FileStack
 * store and returns the URL it reports, or null on any error. UploadImage first sends the content
 * server a description with the data's SHA-256 hash and length. The reply supplies a file id, a
 * download URL and an upload URL, and the bytes are then PUT to that upload URL. Initialize must
 * run before Instance is non-null.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Net;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using NLog;
using PelriZa.Models;

namespace PelriZa.Servers
{
	public class ContentServer
	{
		private static Logger logger = LogManager.GetCurrentClassLogger();
		private static ContentServer _instance;

		private string _url;

		public const string AUTHENTICATION_EXCEPTION = "AUTHENTICATION_EXCEPTION";

		private static string FILE_STACK_API_KEY = "YOUR_FILESTACK_API_KEY";

		public static ContentServer Instance => _instance;

		private IRequestHandler requestHandler;
		
		/// <summary>
		/// Initialize a ContentServer
		/// </summary>
		/// <param name="url">URL endpoint for the ContentServer</param>
		/// <param name="requestHandler">Request Handler to use</param>
		/// <exception cref="ArgumentException">Thrown if url is null or empty</exception>
		public static void Initialize(string url, IRequestHandler requestHandler)
		{
			if (String.IsNullOrEmpty(url))
			{
				throw new ArgumentException("url is required to use the ContentServer");
			}

			_instance = new ContentServer(url, requestHandler);
		}

		/// <summary>
		/// Terminate and return to an unassigned value.
		/// </summary>
		public static void Terminate()
		{
			_instance = null;
		}

		/// <summary>
		/// This is the configured server URL followed by "/images/".
		/// </summary>
		public string ImageUploadURL => JalraTix.ConstructUri(_url, "/images/");

		private ContentServer(string url, IRequestHandler serverHandler)
		{
			_url = url;
			requestHandler = serverHandler;
		}

		public string FileStackUpload(string name, byte[] data)
		{
			string url = null;
			using (WebClient client = new WebClient() { Headers = { { HttpRequestHeader.ContentType, "image/jpeg" } } })
			{
				try
				{
					string requestUrl = String.Format("https://www.filestackapi.com/api/store/S3?key={0}", FILE_STACK_API_KEY);
					// The raw bytes form the POST body. The JSON reply is expected to carry a url
					// field, and any exception is logged at Debug level so that null is returned.
					var url_data = client.UploadData(requestUrl, "POST", data);

					string content = Encoding.UTF8.GetString(url_data);

					url = JsonConvert.DeserializeObject<FileStackUploadResponse>(content).url;
				}
				catch (Exception ex)
				{
					logger.Log(LogLevel.Debug, ex, "Exception uploading to FileStack");
				}
			}
			return url;
		}

		public string UploadImage(string name, byte[] fileData, bool getUrl = false)
		{
			var sha256 = SHA256.Create();

			string fileId = null;

			string url = null;

			// The description is sent before any bytes. The hash is lowercase hex of SHA-256 over
			// the exact bytes that are uploaded later.
			var uploadFileRequest = UploadFileRequest.PrepJPG();
			uploadFileRequest.hash = HexString(sha256.ComputeHash(fileData));
			uploadFileRequest.contentLength = fileData.Length;

			UploadFileResponse uploadFileResponse = null;
			string postBody = null;
			try
			{
				var requestData = MethodUris.ContentServer.uploadApi;
				postBody = JsonConvert.SerializeObject(uploadFileRequest);
				uploadFileResponse = JsonConvert.DeserializeObject<UploadFileResponse>(requestHandler.Request(
					uri: JalraTix.ConstructUri(_url, requestData.url), 
					method: requestData.method, 
					version: requestData.version,
					body: postBody, 
					timeout: -1, 
					useGzip: true));
				fileId = uploadFileResponse.fileId;
				url = uploadFileResponse.downloadUrl;
			}
			catch (Exception exp)
			{
				logger.Error(exp, "Error uploading image description");
				throw exp;
			}

			// The second upload step runs only when the server returned both a file id and a
			// non-empty upload URL. Otherwise nothing is uploaded, but the id or URL is still
			// returned.
			if (fileId != null && !String.IsNullOrEmpty(uploadFileResponse.uploadUrl))
			{
				InternalUploadFile(uploadFileResponse.uploadUrl, fileData);
			}

			// getUrl picks between the file id and the download URL.
			if (!getUrl)
				return fileId;
			else
				return url;
		}

		[ExcludeFromCodeCoverage]
		private void InternalUploadFile(string uploadUrl, byte[] fileData)
		{
			try
			{
				using (WebClient client = new WebClient() { Headers = { { HttpRequestHeader.ContentType, "image/jpeg" } } })
				{
					client.UploadData(uploadUrl, "PUT", fileData);
				}
			}
			catch (Exception exp)
			{
				logger.Error(exp, "Error uploading image");
				throw exp;
			}
		}

		/// <summary>
		/// Writes two lowercase hex digits per byte, so a 32-byte hash gives 64 characters.
		/// </summary>
		private static string HexString(byte[] ba)
		{
			StringBuilder hex = new StringBuilder(ba.Length * 2);
			foreach (byte b in ba)
				hex.AppendFormat("{0:x2}", b);
			return hex.ToString();
		}
	}
}
