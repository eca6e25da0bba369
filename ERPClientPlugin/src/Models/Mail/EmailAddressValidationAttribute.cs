/*
 * Validation attribute for address fields. It accepts either one address or a list separated by
 * semicolons or commas, and lets blank input pass only when EmptyValid is set.
 */
using System.ComponentModel.DataAnnotations;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models.Mail
{
    class EmailAddressValidationAttribute : ValidationAttribute
    {
        bool multipleEmails;
        bool emptyValid;

        public EmailAddressValidationAttribute(bool multipleEmails)
        {
            this.MultipleEmails = multipleEmails;
            this.EmptyValid = false;
        }

        public EmailAddressValidationAttribute(bool multipleEmails, bool emptyValid)
        {
            this.MultipleEmails = multipleEmails;
            this.EmptyValid = emptyValid;
        }

        public bool MultipleEmails {
            get { return multipleEmails; }
            private set { multipleEmails = value; }
        }

        public bool EmptyValid {
            get { return emptyValid; }
            private set { emptyValid = value; }
        }

        public override bool IsValid(object value)
        {
            var textToValidate = (string)value;
            if (string.IsNullOrWhiteSpace(textToValidate))
                return EmptyValid;

            if (!MultipleEmails)
                return EmailValidationHelper.IsEmailValid(textToValidate);

            bool result = true;
            bool setEmailsForValidation = false;

            foreach (var email in EmailValidationHelper.ExtractEmails(textToValidate))
            {
                result &= EmailValidationHelper.IsEmailValid(email);
                setEmailsForValidation = true;
            }
            return result && setEmailsForValidation;
        }
    }
}
