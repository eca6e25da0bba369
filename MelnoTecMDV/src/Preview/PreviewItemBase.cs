/*
 * Abstract base for preview items. It holds the owning controller, a display name, a visibility
 * flag and a random per-instance internal name, all as change-notifying view-model properties, so
 * a containing collection can react when Visible changes. Subclasses supply the control, the info
 * text and the asynchronous ShowPreview. They can call SplitLink to break a DMS link into its
 * service host, item and version.
 */
using TorroNix.FileView;
using MelnoTec.Common;
using MelnoTec.Common.WPF;
using MelnoTec.DMS.ClientPlugin.API;
using DevExpress.Mvvm;
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace TorroNix.Preview
{
    internal abstract class PreviewItemBase : ViewModelBase, IPreviewItem
    {
        private PreviewController m_controller;
        private Boolean disposedValue;

        public PreviewController Controller { get { return m_controller; } }
        /// <summary>
        /// A new GUID string is set per instance, so two items with the same ItemName still differ.
        /// </summary>
        public String InternalName { get { return GetValue<String>(); } set { SetValue<String>(value); } }
        public abstract UIElement Control { get; }
        public String ItemName { get { return GetValue<String>(); } set { SetValue<String>(value); } }
        public abstract String ItemInfoText { get; set; }
        /// <summary>
        /// The owning collection listens for changes to this property and uses them to recompute
        /// its selection and tab state.
        /// </summary>
        public Boolean Visible { get { return GetValue<Boolean>(); } set { SetValue<Boolean>(value); } }

        public PreviewItemBase(PreviewController controller, String itemName)
        {
            m_controller = controller;
            // A null name becomes an empty string, so ItemName is not null right after
            // construction.
            ItemName = itemName ?? String.Empty;
            Visible = true;
            InternalName = Guid.NewGuid().ToString();
        }

        public abstract Task<Boolean> ShowPreview(IPreviewInfo info);


        /// <summary>
        /// Splits a DMS link into an absolute host URI, the last path segment as the item, and the
        /// query as the version. Every malformed input throws instead of returning partial results.
        /// </summary>
        protected void SplitLink(String link, out Uri host, out String item, out String version)
        {
            if (String.IsNullOrEmpty(link))
            {
                throw new ArgumentException(FileViewRes.LinkIsInvalidMessage, nameof(link));
            }

            // A leading "DMS:" of any case is cut off by its four characters. The remainder must
            // still parse with the DMS scheme, or the checks below throw.
            if (link.StartsWith("DMS:", StringComparison.CurrentCultureIgnoreCase))
            {
                link = link.Substring(4);
            }

            if (!Uri.IsWellFormedUriString(link, UriKind.RelativeOrAbsolute))
            {
                throw new ArgumentException(FileViewRes.LinkIsInvalidMessage, nameof(link));
            }

            var uri = new Uri(link);

            if (!uri.Scheme.Equals("DMS", StringComparison.InvariantCultureIgnoreCase))
            {
                throw new Exception(FileViewRes.LinkSchemeIsNotDMS + link + FileViewRes.MessageLinkIsInvalidRequiresTheForm);
            }

            // Segments begin with "/", so three segments mean a root, a scheme-or-port segment and
            // an item name.
            if (uri.Segments.Length < 3)
            {
                throw new Exception(FileViewRes.LinkSchemeIsNotDMS + link + FileViewRes.MessageLinkIsInvalidRequiresTheForm);
            }

            var segs = uri.Segments;

            var isLocalhost = false;
            var hostUrl = String.Empty;
            if (uri.Authority.Equals("localhost", StringComparison.CurrentCultureIgnoreCase) && new Regex(@"\d\d\d+").IsMatch(segs[1]))
            {
                hostUrl = "http://localhost:" + segs[1].TrimEnd('/');
                for (var i = 2; i < segs.Length - 1; i++)
                {
                    hostUrl += "/" + segs[i].TrimEnd('/');
                }

                isLocalhost = true;
            }

            if (!isLocalhost)
            {
                hostUrl = segs[1].TrimEnd('/') + "://" + uri.Authority;
                for (var i = 2; i < segs.Length - 1; i++)
                {
                    hostUrl += "/" + segs[i].TrimEnd('/');
                }
            }

            if (!Uri.IsWellFormedUriString(hostUrl, UriKind.Absolute))
            {
                throw new Exception(FileViewRes.LinkSchemeIsNotDMS + link + FileViewRes.MessageLinkIsInvalidRequiresTheForm);
            }

            host = new Uri(hostUrl);
            item = segs[segs.Length - 1];
            version = null;
            // The version is the query without its leading question mark. Without a query, version
            // stays null.
            if (!String.IsNullOrEmpty(uri.Query))
            {
                version = uri.Query.Substring(1);
            }
        }

        /// <summary>
        /// This only records that disposal ran; overrides add the actual cleanup.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Ändern Sie diesen Code nicht. Fügen Sie Bereinigungscode in der Methode "Dispose(bool disposing)" ein.
            Dispose(disposing: true);
        }
    }
}
