/*
 * A Span whose inlines are rebuilt from a markup string. Setting Text wraps the string in a fixed
 * prefix and suffix, parses it with XamlReader as a Paragraph, and moves that paragraph's inlines
 * into this span. Content feeds Text: a string is copied into it, while a Run is bound to it
 * one-way, so the Run's value drives the formatted output. LinkClick holds a routed handler that
 * is attached to top-level Hyperlink inlines both when the text is parsed and when the handler is
 * set afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Documents;

#region Using Directives

#endregion

namespace MelnoTec.Common.WPF.Translation
{
    #region Using Directives

    #endregion

    /// <summary>
    ///     Represents a textblock widget with optional inline formatting able to be grabbed by the
    ///     translation service to translate its string contents.
    /// </summary>
    /// <seealso cref="System.Windows.Documents.Span" />
    [System.Windows.Markup.ContentProperty("Content")]
    public class Formatted : Span
    {
        #region Constructors

        /// <summary>
        ///     Instantiates an instance of <see cref="Formatted" />.
        /// </summary>
        public Formatted()
        {
        }

        #endregion

        #region Properties

        /// <summary>
        ///     Gets/sets the text to be shown.
        /// </summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        ///     Gets/sets the description of the run.
        /// </summary>
        public object Content
        {
            get { return GetValue(ContentProperty); }
            set { SetValue(ContentProperty, value); }
        }

        #endregion

        #region Fields

        /// <summary>
        ///     Access to the text dependency property.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register(StringResolver.GetString(-758236058), typeof(string), typeof(Formatted),
            new FrameworkPropertyMetadata(null, OnStringTextChanged));

        /// <summary>
        ///     Access to the content dependency property.
        /// </summary>
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register(StringResolver.GetString(-758237299), typeof(object), typeof(Formatted),
            new FrameworkPropertyMetadata(null, OnTextPropertiesChanged));

        /// <summary>
        ///     Gets/sets the link click event.
        /// </summary>
        public static readonly DependencyProperty LinkClickProperty =
            DependencyProperty.Register(StringResolver.GetString(-758237309), typeof(RoutedEventHandler), typeof(Formatted),
            new PropertyMetadata(null, OnLinkClickPropertiesChanged));

        #endregion

        #region Methods

        private static void OnTextPropertiesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var d2 = (Formatted)d;
            // Any earlier binding is cleared first so that a previously bound Run stops feeding
            // Text; for content that is neither a string nor a Run, nothing replaces it.
            BindingOperations.ClearBinding(d2, TextProperty);

            string stringValue = e.NewValue as string;
            if (stringValue != null)
            {
                d2.Text = stringValue;
            }
            else if (e.NewValue is Run)
            {
                // The path is resolved at run time and read from the Run given as the source;
                // OneWay means changes to Text never flow back to the Run.
                Binding myBind = new Binding(StringResolver.GetString(-758236058));
                myBind.Source = e.NewValue;
                myBind.Mode = BindingMode.OneWay;

                d2.SetBinding(TextProperty, myBind);
            }
        }

        private static void OnStringTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Formatted f = (Formatted)d;

            try
            {
                string txt = e.NewValue as string;
                // Null or empty text returns early and leaves the current inlines untouched.
                if (!String.IsNullOrEmpty(txt))
                {
                    // The raw text is placed between a fixed opening string and a fixed closing
                    // string, so it may contain inline markup, such as Hyperlink elements, that
                    // XamlReader turns into objects.
                    string textValue = StringResolver.GetString(-758237197) + txt + StringResolver.GetString(-758237409);
                    using (MemoryStream ms = new MemoryStream())
                    {
                        using (StreamWriter sw = new StreamWriter(ms))
                        {
                            sw.Write(textValue);
                            sw.Flush();
                            // The stream is rewound after flushing; otherwise XamlReader would
                            // start reading at the end of the written data.
                            ms.Seek(0, SeekOrigin.Begin);
                            Paragraph par = System.Windows.Markup.XamlReader.Load(ms) as Paragraph;

                            // The handler is read before the inlines are moved, so links parsed
                            // now receive it; a handler set later is attached by
                            // OnLinkClickPropertiesChanged instead.
                            RoutedEventHandler onLinkClicked = GetLinkClick(d);
                            if (onLinkClicked != null)
                            {
                                // Only direct children of the paragraph are searched, so a
                                // Hyperlink nested inside Bold or another span is not wired.
                                IEnumerable<Hyperlink> hyperlinks = par.Inlines?.OfType<Hyperlink>();
                                if (hyperlinks != null && hyperlinks.Any())
                                {
                                    foreach (Hyperlink link in hyperlinks)
                                    {
                                        link.Click += onLinkClicked;
                                    }
                                }
                            }

                            // Clearing happens only after parsing has succeeded; a parse error
                            // jumps to the empty catch and keeps the previous inlines.
                            f.Inlines.Clear();
                            if (par != null && par.Inlines.Any())
                            {
                                // A snapshot is taken so the loop does not enumerate par.Inlines
                                // while its elements are being added to this span.
                                Inline[] inlines = par.Inlines.ToArray();
                                foreach (Inline inline in inlines)
                                {
                                    f.Inlines.Add(inline);
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        ///     Helper for direct request of the <see cref="LinkClickProperty" /> attached property value.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static RoutedEventHandler GetLinkClick(DependencyObject obj)
        {
            return (RoutedEventHandler)obj.GetValue(LinkClickProperty);
        }

        /// <summary>
        ///     Helper for setting the <see cref="LinkClickProperty" /> on a DependencyObject.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="value"></param>
        public static void SetLinkClick(DependencyObject obj, EventHandler<RoutedEventArgs> value)
        {
            // The generic handler is wrapped in a RoutedEventHandler because that is the type the
            // property stores; passing null clears the value.
            obj.SetValue(LinkClickProperty, value != null ? new RoutedEventHandler(value) : null);
        }

        private static void OnLinkClickPropertiesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A null value, or a value that is not a RoutedEventHandler, is ignored.
            RoutedEventHandler newvalue = e.NewValue as RoutedEventHandler;
            if (newvalue != null)
            {
                Formatted formatted = d as Formatted;
                if (formatted != null)
                {
                    try
                    {
                            // Wires the handler onto hyperlinks already present in the span, which
                            // covers the case where Text was parsed before the handler was set;
                            // only top-level inlines are searched.
                            IEnumerable<Hyperlink> hyperlinks = formatted.Inlines?.OfType<Hyperlink>();
                        if (hyperlinks != null && hyperlinks.Any())
                        {
                            foreach (Hyperlink link in hyperlinks)
                            {
                                link.Click += newvalue;
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        #endregion
    }
}
