using System;
namespace MelnoTec.DMS.ClientPlugin.API
{
    /// <summary>
    /// Handles WebPresence related workflows
    /// </summary>
    public interface IPhoneManager
    {
        /// <summary>
        /// Indicates wether or not a call can be initiated
        /// </summary>
        bool IsEnabled { get; }

        /// <summary>
        /// Initiate a call to the given number
        /// </summary>
        /// <param name="number">number to call</param>
        /// <returns>IPhoneCall-Object representing the started call</returns>
        IPhoneCall MakeCall(string number);

        /// <summary>
        /// Prefix for internal phone number
        /// </summary>
        string ExtLinePrefix { get; }

        /// <summary>
        /// Prefix for 'national' numbers
        /// </summary>
        string CountryPrefix { get; }

        /// <summary>
        /// Country code e.g. 49 for Germany
        /// </summary>
        string CountryCode { get; }

        /// <summary>
        /// Prefix for 'area' numbers
        /// </summary>
        string AreaPrefix { get; }

        /// <summary>
        /// Area code e.g. 221 for Cologne
        /// </summary>
        string AreaCode { get; }

        /// <summary>
        /// Prefix for international numbers
        /// </summary>
        string IntPhonePrefix { get; }
    }
}
