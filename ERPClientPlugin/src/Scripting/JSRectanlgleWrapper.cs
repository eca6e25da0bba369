/*
 * Exposes a RectangleF to scripts as read-only bottom, left, top, right, width and height numbers.
 * NoDefaultScriptAccess hides every member, so only those marked ScriptMember are visible to JS.
 */
using Microsoft.ClearScript;
using System.Drawing;
using System.Windows;

namespace MelnoTec.DMS.ClientPlugin.ERP.Scripting {
    /// <summary>
    /// Die Klasse <see cref="JSRectanlgleWrapper"/> kapselt die Struktur <see cref="System.Drawing.RectangleF"/> für JS.
    /// </summary>
    [NoDefaultScriptAccess]
    public class JSRectanlgleWrapper {
        /// <summary>
        /// RectangleF is a struct, so this holds a copy, and later changes to the caller's
        /// rectangle are not seen here.
        /// </summary>
        private RectangleF m_rect;

        public JSRectanlgleWrapper(RectangleF rect) {
            m_rect = rect;
        }

        [ScriptMember("bottom")]
        public double Bottom {
            [ScriptMember]
            get { return m_rect.Bottom; }
        }

        [ScriptMember("left")]
        public double Left {
            [ScriptMember]
            get { return m_rect.Left; }
        }

        [ScriptMember("top")]
        public double Top {
            [ScriptMember]
            get { return m_rect.Top; }
        }

        /// <summary>
        /// Right is Left plus Width, and Bottom is Top plus Height, as RectangleF computes them;
        /// for example, x 10 with width 5 gives right 15.
        /// </summary>
        [ScriptMember("right")]
        public double Right {
            [ScriptMember]
            get { return m_rect.Right; }
        }

        [ScriptMember("width")]
        public double Width {
            [ScriptMember]
            get { return m_rect.Width; }
        }

        [ScriptMember("height")]
        public double Height {
            [ScriptMember]
            get { return m_rect.Height; }
        }
    }
}
