using System;
using System.Windows.Data;
using System.Windows.Markup;

#region Using Directives

#endregion

namespace MelnoTec.Common.WPF.Translation
{
    #region Using Directives

    #endregion

    /// <summary>
    ///     Markup extension to generate translated output with optional context.
    /// </summary>
    [ContentProperty("Id")]
    [MarkupExtensionReturnType(typeof(string))]
    public class trExtension : MarkupExtension
    {
        #region Fields

        /// <summary>
        ///     Id of the context.
        /// </summary>
        private string m_Id;

        /// <summary>
        ///     The context of the translation.
        /// </summary>
        private string m_Context;

        /// <summary>
        ///     Indicator for no update method of translation.
        /// </summary>
        private bool m_bNoUpdate;

        /// <summary>
        ///     Backing data for the translation block.
        /// </summary>
        private TranslationData m_Data;

        #endregion

        #region Constructors

        /// <summary>
        ///     Instantiates a translation run object.
        /// </summary>
        public trExtension()
        {
        }

        /// <summary>
        ///     Instantiates a translation run object.
        /// </summary>
        public trExtension(string id)
        {
            // Only this constructor sets NoUpdate; the default constructor relies on the field
            // default, false, for the same effect.
            Id = id;
            NoUpdate = false;
        }

        #endregion

        #region Properties

        /// <summary>
        ///     Gets/sets the Id of the context.
        /// </summary>
        [System.Windows.Markup.ConstructorArgument("id")]
        public string Id
        {
            get { return m_Id; }
            set { m_Id = value; }
        }

        /// <summary>
        ///     Gets/sets the context of the translation.
        /// </summary>
        public string Context
        {
            get { return m_Context; }
            set { m_Context = value; }
        }

        /// <summary>
        ///     Gets/sets whether the translation should be updateable after the context changes.
        /// </summary>
        public bool NoUpdate
        {
            get { return m_bNoUpdate; }
            set { m_bNoUpdate = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        ///     Returns an object that is provided as the value of the target
        ///     property for this markup extension.
        /// </summary>
        /// <param name="serviceProvider">
        ///     A service provider helper that can provide services for
        ///     the markup extension.
        /// </param>
        /// <returns>
        ///     The object value to set on the property where the extension is applied.
        /// </returns>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (NoUpdate)
            {
                // A fixed string: the data is kept in a field but nothing ever reads its changes,
                // so language changes are not shown.
                m_Data = new TranslationData(Id, Context);
                return m_Data.Value;
            }
            // The binding holds the data as its source, so the text updates when the language
            // changes; nothing here disposes it.
            Binding result = new Binding(StringResolver.GetString(-758237430)) { Source = new TranslationData(Id, Context), Mode = BindingMode.OneWay };
            return result.ProvideValue(serviceProvider);
        }

        #endregion
    }
}
