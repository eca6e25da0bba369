namespace MelnoTec.DMS.ClientPlugin.Preview
{
    /// <summary>
    /// Zoom-Einstellungen
    /// </summary>
    public class ZoomSettings
    {
        /// <summary>
        /// Standard-Konstruktor der Klasse ZoomSettings
        /// </summary>
        public ZoomSettings()
        {
        }

        /// <summary>
        /// backing field
        /// </summary>
        private float _zoomFactor = 1;

        /// <summary>
        /// Aktueller Zoom-Faktor
        /// </summary>
        public float ZoomFactor
        {
            get
            {
                return _zoomFactor;
            }

            set
            {
                // The clamp runs only after the inequality test, so assigning an out-of-range
                // value equal to nothing stored still marks Changed, e.g. 500 becomes 100 and a
                // second 500 is compared against 100 and clamps again.
                if (_zoomFactor != value)
                {
                    // Keeps the factor within 0.001 to 100; 250 is stored as 100 and 0 as 0.001.
                    _zoomFactor = System.Math.Max(0.001f, System.Math.Min(100f, value));
                    Changed = true;
                }
            }
        }

        /// <summary>
        /// backing field
        /// </summary>
        private ZoomMode _mode = ZoomMode.PageWidth;

        /// <summary>
        /// Bildlauf-Modus
        /// </summary>
        public ZoomMode Mode
        {
            get
            {
                return _mode;
            }

            set
            {
                if (_mode != value)
                {
                    _mode = value;
                    Changed = true;
                }
            }
        }

        /// <summary>
        /// backing field
        /// </summary>
        private bool _expandMetadata = true;

        /// <summary>
        /// expandierte Metainformationen
        /// </summary>
        public bool ExpandMetadata
        {
            get
            {
                return _expandMetadata;
            }

            set
            {
                if (_expandMetadata != value)
                {
                    _expandMetadata = value;
                    Changed = true;
                }
            }
        }

        /// <summary>
        /// Zoom-Einstellungen auf Standard zurücksetzen
        /// </summary>
        public void ToDefault()
        {
            // Writes the backing fields directly so the reset does not itself set Changed, which
            // is then cleared explicitly.
            _mode = ZoomMode.PageWidth;
            _zoomFactor = 1;
            _expandMetadata = true;
            Changed = false;
        }

        /// <summary>
        /// backing field
        /// </summary>
        private bool _changed = false;

        /// <summary>
        /// Einstellung geändert?
        /// </summary>
        public bool Changed
        {
            get
            {
                return _changed;
            }

            set
            {
                _changed = value;
            }
        }

        ///<summary>
        /// Bildlauf-Modus
        /// </summary>
        public enum ZoomMode
        {
            /// <summary>
            /// kein
            /// </summary>
            None = 0,

            /// <summary>
            /// Seitenbreite
            /// </summary>
            PageWidth = 1,

            /// <summary>
            /// ganze Seite
            /// </summary>
            Page = 2
        }
    }
}
