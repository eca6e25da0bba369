using MelnoTec.Common;
using MelnoTec.DMS.Connection.Types;

namespace MelnoTec.DMS.Connection
{
    /// <summary>
    /// UI callbacks used during login. The bool results report whether the user confirmed or
    /// supplied the requested input.
    /// </summary>
    public interface ILoginHandler
    {
        /// <summary>
        /// login wants to change the password
        /// </summary>
        /// <param name="withUsername">username cant be changed</param>
        /// <param name="newPassword">the new password</param>
        bool ChangePassword(bool withUsername, string userName, ref string currentPassword, out string newPassword);
        
        /// <summary>
        /// displays an error message
        /// </summary>
        /// <param name="message">to displayed message may be localized</param>
        void ShowError(string message);

        /// <summary>
        /// change of password has faild
        /// </summary>
        void ShowChangePasswordError(string message, UserManagementPasswordPolicy policy = null);

        /// <summary>
        /// displays an information
        /// </summary>
        /// <param name="message">to displayed message may be localized</param>
        void ShowInfo(string message);
        
        /// <summary>
        /// shows a question with Yes and No
        /// </summary>
        /// <param name="question">to displayed message may be localized</param>
        /// <returns>true if the answer is yes</returns>
        bool Question(string question);

        /// <summary>
        /// shows a question with Yes, No and Cancel-Option
        /// </summary>
        /// <param name="question">to displayed message may be localized</param>
        /// <param name="doCancel">returns true if cancel was selected</param>
        /// <returns>true if the answer is yes</returns>
        bool QuestionCancel(string question, out bool doCancel);



        /// <summary>
        /// Get the credentials for login
        /// </summary>
        bool GetCredentials(GetCredentialsParams param,
                                                                             ref string user, out string password,
                                                                             out bool saveAccountCredentials);
        /// <summary>
        /// request a second factor for login
        /// </summary>
        bool GetSecondFactor(GetSecondFactorParams param,
                                                out string secondFactor, out bool trustDevice);


        /// <summary>
        /// request a second factor for login with provisioning
        /// </summary>
        bool InitSecondFactor(GetSecondFactorParams param, SecondFactorInfo info,
            out string secondFactor);


        /// <summary>
        /// execute a longruning command in background
        /// </summary>
        T PerformBackgroundAction<T>(string name, bool canCancel, System.Func<IProgressStatus, T> action);

        /// <summary>
        /// called on login success
        /// </summary>
        void LoginSucceeded();

        /// <summary>
        /// called on login fail
        /// </summary>
        void LoginFailed(bool dropCredentials, bool byAutoLogin, string message = null);

        /// <summary>
        /// called when the change has been done
        /// </summary>
        void ChangePasswordSucceeded();

        
        /// <summary>
        /// Product version of the hosting application.
        /// </summary>
        string ProductVersion { get; }
    }
}
