using System;
using System.Collections.Generic;

namespace MelnoTec.DATEVconnect
{
    /// <summary>
    /// Message is overridden to return only the type name, so any extra context travels in
    /// ExceptionDetails.
    /// </summary>
    public class DatevException : System.Exception
    {
        public DatevException(DatevExceptionType type)
        {
            Type = type;
            ExceptionDetails = new Dictionary<string, string>();
        }

        public DatevException(DatevExceptionType type, Dictionary<string, string> exceptionDetails)
        {
            Type = type;
            // A null details map is replaced by an empty one, so GetDetail never has to deal with
            // a null dictionary.
            ExceptionDetails = exceptionDetails ?? new Dictionary<string, string>();
        }
        public DatevExceptionType Type { get; }

        /// <summary>
        /// Additional details that can be included for further information and error output, e.g. chosen client number.
        /// </summary>
        public Dictionary<string, string> ExceptionDetails { get; set; }

        /// <summary>
        /// Returns the value of a requested exception detail.
        /// </summary>
        /// <param name="detailKey">The key value of the requested exception detail.</param>
        /// <returns>The value of the exception detail. In case of a not existing key, an empty string is returned.</returns>
        public string GetDetail(string detailKey)
        {
            // A missing key gives an empty string instead of throwing, so callers can read details
            // without first checking the key.
            if (ExceptionDetails.TryGetValue(detailKey, out string value))
            {
                return value;
            }
            return "";
        }

        public override string ToString()
        {
            return "DATEV-Exception: " + Type.ToString("g");
        }

        public override string Message => ToString();
    }

    public class DatevExceptionDetails
    {
        /// <summary>
        /// stores the selected fiscal year during an error
        /// </summary>
        public const string FiscalYear = "fiscal_year";

        /// <summary>
        /// stores the consultant number from the export object (configuration)
        /// </summary>
        public const string ConsultantNum = "consultant_number";

        /// <summary>
        /// stores the client number from the export object (configuration)
        /// </summary>
        public const string ClientNum = "client_number";

        /// <summary>
        /// stores the selected folder name
        /// </summary>
        public const string FolderName = "folder_name";

        /// <summary>
        /// stores the list of available DATEV-Import folder names
        /// </summary>
        public const string ConfiguratedFolderNames = "configurated_folder_names";

        /// <summary>
        /// stores the HTTP status code of a failed request, and its reason phrase
        /// </summary>
        public const string HTTP_CODE = "http_code";
        public const string HTTP_CODE_TEXT = "http_code_text";
    }

    /// <summary>
    /// The desktop client's name for the detail keys.
    /// </summary>
    public class DetailName : DatevExceptionDetails
    {
    }
}
