namespace TorroNix.PropertiesManagement.Models.TabModels
{
    using MelnoTec.DMS.ClientPlugin.API;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// A model that supports all common props from at least two objects.
    /// </summary>
    internal abstract class MultiPropertiesTabModel : PropertiesTabModelBase
    {
        /// <summary>
        /// The parent window.
        /// </summary>
        private IParentWindow m_ParentWindow;

        /// <summary>
        /// Initializes a new instance of the <see cref="MultiPropertiesTabModel" /> class.
        /// </summary>
        /// <param name="parentWindow">The parent window.</param>
        internal MultiPropertiesTabModel(IParentWindow parentWindow)
        {
            // Kept for subclasses through ParentWindow, and never changed after construction.
            this.m_ParentWindow = parentWindow;
        }

        public IParentWindow ParentWindow
        {
            get
            {
                return this.m_ParentWindow;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this multiform has only one element.
        /// </summary>
        public bool HasOneElement
        {
            get
            {
                // Set by subclasses on reload. Single-item behavior in subclasses, such as
                // renaming and validation, depends on it.
                return this.GetValue<bool>("HasOneElement");
            }

            set
            {
                this.SetValue<bool>(value, "HasOneElement");
            }
        }

        /// <summary>
        /// Gets or sets the item image.
        /// </summary>
        public ImageSource ItemImage
        {
            get
            {
                return this.GetValue<ImageSource>("ItemImage");
            }

            set
            {
                this.SetValue<ImageSource>(value, "ItemImage");
            }
        }

        /// <summary>
        /// Gets or sets the GUID.
        /// </summary>
        public string GUID
        {
            get
            {
                return this.GetValue<string>("GUID");
            }

            set
            {
                this.SetValue<string>(value, "GUID");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has import date.
        /// </summary>
        public bool HasImportDate
        {
            // Lets a view hide the import fields when no import date applies.
            get
            {
                return this.GetValue<bool>("HasImportDate");
            }

            set
            {
                this.SetValue<bool>(value, "HasImportDate");
            }
        }

        /// <summary>
        /// Gets or sets the date time the item was imported.
        /// </summary>
        public string Imported
        {
            // Stored as display text, not as a date, so subclasses can show a combined value or a
            // localized word such as "Different".
            get
            {
                return this.GetValue<string>("Imported");
            }

            set
            {
                this.SetValue<string>(value, "Imported");
            }
        }

        /// <summary>
        /// Gets or sets the user name of the user that imported the item.
        /// </summary>
        public string ImportedBy
        {
            get
            {
                return this.GetValue<string>("ImportedBy");
            }

            set
            {
                this.SetValue<string>(value, "ImportedBy");
            }
        }

        /// <summary>
        /// Gets or sets the user name of the on behalf of user, if the item was imported on behalf of another user.
        /// </summary>
        public string ImportedOnBehalfOf
        {
            get
            {
                return this.GetValue<string>("ImportedOnBehalfOf");
            }

            set
            {
                this.SetValue<string>(value, "ImportedOnBehalfOf");
            }
        }

        /// <summary>
        /// Gets or sets the date time the item was created.
        /// </summary>
        public string Created
        {
            // Display text set by the subclass, for example a date common to all items.
            get
            {
                return this.GetValue<string>("Created");
            }

            set
            {
                this.SetValue<string>(value, "Created");
            }
        }

        /// <summary>
        /// Gets or sets the user name of the user that created the item.
        /// </summary>
        public string CreatedBy
        {
            // Holds either a single shared user name or a localized "Different" when the items
            // differ.
            get
            {
                return this.GetValue<string>("CreatedBy");
            }

            set
            {
                this.SetValue<string>(value, "CreatedBy");
            }
        }

        /// <summary>
        /// Gets or sets the user name of the on behalf of user, if the item was created on behalf of another user.
        /// </summary>
        public string CreatedOnBehalfOf
        {
            // Blank when no item carries an on-behalf user.
            get
            {
                return this.GetValue<string>("CreatedOnBehalfOf");
            }

            set
            {
                this.SetValue<string>(value, "CreatedOnBehalfOf");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the modification date.
        /// </summary>
        public bool HasModificationDate
        {
            // False when no item has a modification date. The modification fields may then keep
            // old values and should be hidden.
            get
            {
                return this.GetValue<bool>("HasModificationDate");
            }

            set
            {
                this.SetValue<bool>(value, "HasModificationDate");
            }
        }

        /// <summary>
        /// Gets or sets the date time the item was last modified.
        /// </summary>
        public string Modified
        {
            // Display text. Items without a modification date may be given their creation date by
            // subclasses.
            get
            {
                return this.GetValue<string>("Modified");
            }

            set
            {
                this.SetValue<string>(value, "Modified");
            }
        }

        /// <summary>
        /// Gets or sets the user name of the user that modified the item.
        /// </summary>
        public string ModifiedBy
        {
            get
            {
                return this.GetValue<string>("ModifiedBy");
            }

            set
            {
                this.SetValue<string>(value, "ModifiedBy");
            }
        }

        /// <summary>
        /// Gets or sets the user name of the on behalf of user, if the item was modified on behalf of another user.
        /// </summary>
        public string ModifiedOnBehalfOf
        {
            get
            {
                return this.GetValue<string>("ModifiedOnBehalfOf");
            }

            set
            {
                this.SetValue<string>(value, "ModifiedOnBehalfOf");
            }
        }
    }
}
