/*
 * Validates a bound field by asking a property model reached through a BindingProxy, ignoring the
 * value passed in. The model is the proxy's Data itself or the object wrapped by a
 * PropertyChangeProxy there; when neither yields one, every value is reported valid.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
    internal class EntityFieldValidationRule : ValidationRule
    {
        private BindingProxy m_bindingProx;


        public EntityFieldValidationRule() : base()
        {
        }

        /// <summary>
        /// Returns the model's error text as the failure message when its Validate fails; the
        /// culture argument is not read.
        /// </summary>
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            string error;
            var model = Model;
            if (model != null)
            {
                if (!model.Validate(out error))
                {
                    return new ValidationResult(false, error);
                }  
            }
            
            return ValidationResult.ValidResult;
        }

        private EntityEdit.Models.EntityDialogPropertyModelBase Model
        {
            get
            {
                var dataObj = m_bindingProx?.Data;
                var model = dataObj as EntityEdit.Models.EntityDialogPropertyModelBase;
                if (model != null)
                    return model;
                var proxy = dataObj as PropertyChangeProxy;
                if (proxy != null)
                {
                    model = proxy.Object as EntityEdit.Models.EntityDialogPropertyModelBase;
                    if (model != null)
                        return model;
                }
                return null;
            }
        }

        /// <summary>
        /// Write-only; until it is set, Model is null and every value passes.
        /// </summary>
        public BindingProxy BindingProxy
        {
            set { this.m_bindingProx = value; }
        }


       
    }

}
