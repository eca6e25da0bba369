// Stand-in for the HTML renderer for WPF (TheArtOfDev.HtmlRenderer.WPF): a panel that holds HTML text and asks its
// owner for the stylesheets and images the HTML links to, through the StylesheetLoad and ImageLoad routed events.
// No HTML is laid out or drawn.
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using TheArtOfDev.HtmlRenderer.Core.Entities;

namespace TheArtOfDev.HtmlRenderer.WPF
{
    /// <summary>Handler of a routed event that carries data of type T.</summary>
    public delegate void RoutedEventHandler<T>(object sender, RoutedEvenArgs<T> args) where T : class;

    /// <summary>Routed event arguments that carry data of type T.</summary>
    public class RoutedEvenArgs<T> : RoutedEventArgs where T : class
    {
        public RoutedEvenArgs(RoutedEvent routedEvent, T data) : base(routedEvent)
        {
            Data = data;
        }

        public T Data { get; }
    }

    /// <summary>A panel that shows HTML text.</summary>
    public class HtmlPanel : Control
    {
        private static readonly Regex StylesheetLinks = new Regex("<link\\b[^>]*\\bhref\\s*=\\s*[\"']?([^\"'\\s>]+)", RegexOptions.IgnoreCase);
        private static readonly Regex ImageSources = new Regex("<img\\b[^>]*\\bsrc\\s*=\\s*[\"']?([^\"'\\s>]+)", RegexOptions.IgnoreCase);

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(HtmlPanel), new PropertyMetadata(null, (d, e) => ((HtmlPanel)d).OnTextChanged((string)e.NewValue)));

        public static readonly RoutedEvent StylesheetLoadEvent = EventManager.RegisterRoutedEvent("StylesheetLoad", RoutingStrategy.Bubble, typeof(RoutedEventHandler<HtmlStylesheetLoadEventArgs>), typeof(HtmlPanel));

        public static readonly RoutedEvent ImageLoadEvent = EventManager.RegisterRoutedEvent("ImageLoad", RoutingStrategy.Bubble, typeof(RoutedEventHandler<HtmlImageLoadEventArgs>), typeof(HtmlPanel));

        /// <summary>The HTML text.</summary>
        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        /// <summary>Raised for each stylesheet the HTML links to; the handler may hand the stylesheet text in.</summary>
        public event RoutedEventHandler<HtmlStylesheetLoadEventArgs> StylesheetLoad
        {
            add => AddHandler(StylesheetLoadEvent, value);
            remove => RemoveHandler(StylesheetLoadEvent, value);
        }

        /// <summary>Raised for each image the HTML shows; the handler may hand the image in.</summary>
        public event RoutedEventHandler<HtmlImageLoadEventArgs> ImageLoad
        {
            add => AddHandler(ImageLoadEvent, value);
            remove => RemoveHandler(ImageLoadEvent, value);
        }

        private void OnTextChanged(string html)
        {
            if (string.IsNullOrEmpty(html))
                return;
            foreach (Match link in StylesheetLinks.Matches(html))
                RaiseEvent(new RoutedEvenArgs<HtmlStylesheetLoadEventArgs>(StylesheetLoadEvent, new HtmlStylesheetLoadEventArgs(link.Groups[1].Value)));
            foreach (Match image in ImageSources.Matches(html))
                RaiseEvent(new RoutedEvenArgs<HtmlImageLoadEventArgs>(ImageLoadEvent, new HtmlImageLoadEventArgs(image.Groups[1].Value)));
        }
    }
}

namespace TheArtOfDev.HtmlRenderer.Core.Entities
{
    using System;

    /// <summary>A stylesheet the HTML links to; the handler sets the stylesheet text to use.</summary>
    public class HtmlStylesheetLoadEventArgs : EventArgs
    {
        public HtmlStylesheetLoadEventArgs(string src)
        {
            Src = src;
        }

        public string Src { get; }

        public string SetStyleSheet { get; set; }
    }

    /// <summary>An image the HTML shows; the handler hands the image in through <see cref="Callback"/>.</summary>
    public class HtmlImageLoadEventArgs : EventArgs
    {
        public HtmlImageLoadEventArgs(string src)
        {
            Src = src;
        }

        public string Src { get; }

        /// <summary>Hands the image in; nothing is drawn here, so it is not kept.</summary>
        public void Callback(object image)
        {
        }
    }
}
