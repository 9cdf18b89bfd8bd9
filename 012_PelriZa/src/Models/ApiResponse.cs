/*
 * Data shape for the status and error block of a JSON API reply. It holds a status code from a
 * fixed set, a message, and errors that can carry validation messages per property.
 */
using System.Collections.Generic;

namespace PelriZa.Models
{
	public class ApiResponse
	{
		public ApiResponse()
		{
		}

		public ApiStatus status;
		public List<ApiError> errors;

		public class ApiStatus
		{
			public enum ResponseStatus
			{
				INCOMPLETE,
				COMPLETE,
				GLOBAL_WARNING,
				VALIDATION_WARNING,
				GLOBAL_FAILURE,
				VALIDATION_FAILURE
			}
			public ResponseStatus code;
			public string message;
		}

		public class ApiError
		{
			public string type;
			public List<ApiValidationResult> validationResults;
			public string message;

			public class ApiValidationResult
			{
				public string propertyName;
				public string message;
			}
		}
	}
}
