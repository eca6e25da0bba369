/*
 * Bindable editor model for a barcode scan configuration kept as JSON. Update parses a JSON token
 * into a BarcodeConfig and fills the properties, falling back to defaults when the config is
 * missing or cannot be parsed. GetJson goes the other way and serialises the current values, or
 * null when IsValid fails. Selected directions are a list of enum values that drive the four
 * direction flags. Barcode types are a list of lowercase strings chosen from Types. The scan area
 * edges lie in a 0 to 100 range.
 */
using MelnoTec.Common;
using MelnoTec.ERP;
using MelnoTec.ERP.Connection;
using DevExpress.Mvvm;
using rg;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace MelnoTec.DMS.ClientPlugin.ERP.Models
{
    class BarcodeConfigModel : ViewModelBase
    {
        /// <summary>
        /// The property of a scan profile's extended configuration that holds its barcode settings (the name the
        /// server gives an action's barcode configuration).
        /// </summary>
        public const string STR_PROPERTY_NAME = "barcodeConfig";

        public BarcodeConfigModel()
        {
            // The list starts empty, and BarcodeTypes starts null, so IsValid is false until
            // Update runs or the user selects values.
            SelectedDirections = new List<object>();
            Directions = new ObservableCollection<ListBoxPair<BarcodeDirection>>();
            Directions.Add(new ListBoxPair<BarcodeDirection>(BarcodeDirection.LeftToRight, tr._("von links nach rechts")));
            Directions.Add(new ListBoxPair<BarcodeDirection>(BarcodeDirection.TopToBottom, tr._("von oben nach unten")));
            Directions.Add(new ListBoxPair<BarcodeDirection>(BarcodeDirection.RightToLeft, tr._("von rechts nach links")));
            Directions.Add(new ListBoxPair<BarcodeDirection>(BarcodeDirection.BottomToTop, tr._("von unten nach oben")));

            Types = new ObservableCollection<ListBoxPair<string>>();
            // Each pair holds a type value and its display text; BarcodeTypes stores the chosen
            // values.
            Types.Add(new ListBoxPair<string>(r.bcm(-643450915), r.bcm(-643450941)));
            Types.Add(new ListBoxPair<string>(r.bcm(-643450959), r.bcm(-643450969)));
            Types.Add(new ListBoxPair<string>(r.bcm(-643450987), r.bcm(-643450984)));
            Types.Add(new ListBoxPair<string>(r.bcm(-643450993), r.bcm(-643451022)));
            Types.Add(new ListBoxPair<string>(r.bcm(-643451039), r.bcm(-643451052)));
            Types.Add(new ListBoxPair<string>(r.bcm(-643451045), r.bcm(-643451062)));
            Types.Add(new ListBoxPair<string>(r.bcm(-643451099), r.bcm(-643451093)));
            Types.Add(new ListBoxPair<string>(r.bcm(-643451111), r.bcm(-643451134)));
            Types.Add(new ListBoxPair<string>(r.bcm(-643451657), r.bcm(-643451653)));
            Types.Add(new ListBoxPair<string>(r.bcm(-643451665), r.bcm(-643451681)));
            Types.Add(new ListBoxPair<string>(r.bcm(-643451697), r.bcm(-643451726)));
            Types.Add(new ListBoxPair<string>(r.bcm(-643451743), r.bcm(-643451756)));
        }

        /// <summary>
        /// A null or empty token and a parse failure all leave config null, so UpdateValues applies
        /// every default. Errors are logged, not thrown.
        /// </summary>
        public void Update(Newtonsoft.Json.Linq.JToken jToken)
        {
            BarcodeConfig config = null;
            try
            {
                string json = jToken?.ToString();
                if (!string.IsNullOrEmpty(json))
                {
                    try
                    {
                        config = Newtonsoft.Json.JsonConvert.DeserializeObject<BarcodeConfig>(json);
                    }
                    catch (Exception ex)
                    {
                        Logging.WriteException(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                Logging.WriteException(ex);
            }
            UpdateValues(config);
        }
        void UpdateValues(BarcodeConfig config)
        {
            SelectedDirections.Clear();
            // A missing config counts every flag as set, so all four directions are selected by
            // default.
            if (config?.LeftToRight ?? true)
                SelectedDirections.Add(BarcodeDirection.LeftToRight);
            if (config?.RightToLeft ?? true)
                SelectedDirections.Add(BarcodeDirection.RightToLeft);
            if (config?.TopToBottom ?? true)
                SelectedDirections.Add(BarcodeDirection.TopToBottom);
            if (config?.BottomToTop ?? true)
                SelectedDirections.Add(BarcodeDirection.BottomToTop);

            // Defaults are skew tolerance 5, lengths 2 to 40 and the full area 0,0 to 100,100.
            SkewTolerance = config?.SkewTolerance ?? 5;
            MinLength = config?.MinLength ?? 2;
            MaxLength = config?.MaxLength ?? 40;
            Left = config?.Area?.Left ?? 0;
            Top = config?.Area?.Top ?? 0;
            Right = config?.Area?.Right ?? 100;
            Bottom = config?.Area?.Bottom ?? 100;

            // A new list is assigned each time, so SetValue sees a changed value and notifies
            // bindings.
            BarcodeTypes = new List<object>();
            if (config?.BarcodeTypes?.Any() ?? false)
            {
                foreach (var t in config.BarcodeTypes)
                {
                    BarcodeTypes.Add(t.ToLower());
                }
            }
            else
            {
                // Without configured types, the value of the second Types entry becomes the only
                // selected type.
                BarcodeTypes.Add(r.bcm(-643450959));
            }
        }
        BarcodeConfig GetConfig()
        {
            // An invalid state yields null, which GetJson serialises as the JSON literal null.
            if (!IsValid)
                return null;
            BarcodeConfig config = new BarcodeConfig()
            {
                Area = new ScanRect()
                {
                    Bottom = Bottom,
                    Left = Left,
                    Top = Top,
                    Right = Right,
                },
                BarcodeTypes = BarcodeTypes?.OfType<string>().ToArray() ?? Array.Empty<string>(),
                BottomToTop = BottomToTop,
                LeftToRight = LeftToRight,
                MaxLength = MaxLength,
                MinLength = MinLength,
                RightToLeft = RightToLeft,
                SkewTolerance = SkewTolerance,
                TopToBottom = TopToBottom,
            };
            return config;
        }

        public bool IsValid
        {
            get
            {
                // Edges must keep strict order inside 0 to 100: Top 10 with Bottom 10 fails, while
                // Left 0 with Right 100 passes.
                if (Top < 0 || Bottom > 100 || Top >= Bottom || Left < 0 || Right > 100 || Left >= Right)
                    return false;
                // MinLength may equal MaxLength; SkewTolerance is limited to 0 to 5, the same
                // range SkewToleranceText maps.
                if (MinLength < 0 || MinLength > MaxLength || SkewTolerance < 0 || SkewTolerance > 5)
                    return false;
                if (!(BarcodeTypes?.Any() ?? false))
                    return false;
                if (!(SelectedDirections?.Any() ?? false))
                    return false;

                return true;
            }
        }

        public string CharText
        {
            get { return tr._("(alphanumerisch + Sonderzeichen ohne Leerzeichen und Umbruch)"); }
        }
        public int Left
        {
            get { return GetValue<int>(); }
            set { SetValue(value); }
        }
        public int Right
        {
            get { return GetValue<int>(); }
            set { SetValue(value); }
        }
        public int Top
        {
            get { return GetValue<int>(); }
            set { SetValue(value); }
        }
        public int Bottom
        {
            get { return GetValue<int>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// The flags are computed from SelectedDirections, so they are read-only and follow the
        /// list contents.
        /// </summary>
        public bool LeftToRight { get { return SelectedDirections?.Contains(BarcodeDirection.LeftToRight) ?? false; } }
        public bool RightToLeft { get { return SelectedDirections?.Contains(BarcodeDirection.RightToLeft) ?? false; } }
        public bool TopToBottom { get { return SelectedDirections?.Contains(BarcodeDirection.TopToBottom) ?? false; } }
        public bool BottomToTop { get { return SelectedDirections?.Contains(BarcodeDirection.BottomToTop) ?? false; } }
        public int MinLength
        {
            get { return GetValue<int>(); }
            set { SetValue(value); }
        }
        public int MaxLength
        {
            get { return GetValue<int>(); }
            set { SetValue(value); }
        }
        public int SkewTolerance
        {
            get { return GetValue<int>(); }
            set
            {
                // SetValue returns true only when the value differs, so the text is re-announced
                // only on a real change.
                if (SetValue(value))
                    RaisePropertyChanged(nameof(SkewToleranceText));
            }
        }
        public string SkewToleranceText
        {
            get
            {
                int value = 0;
                // Each step adds 8 starting at 5, so tolerance 3 gives 5 + 3 × 8 = 29. Values
                // outside 0 to 5 leave 0.
                switch (SkewTolerance)
                {
                    case 0:
                        value = 5;
                        break;
                    case 1:
                        value = 13;
                        break;
                    case 2:
                        value = 21;
                        break;
                    case 3:
                        value = 29;
                        break;
                    case 4:
                        value = 37;
                        break;
                    case 5:
                        value = 45;
                        break;
                }
                return tr._("{eindeutige Zeichen} = {0}", value);
            }
        }

        public List<object> BarcodeTypes
        {
            get { return GetValue<List<object>>(); }
            set { SetValue(value); }
        }
        public ObservableCollection<ListBoxPair<BarcodeDirection>> Directions
        {
            get { return GetValue<ObservableCollection<ListBoxPair<BarcodeDirection>>>(); }
            set { SetValue(value); }
        }
        public ObservableCollection<ListBoxPair<string>> Types
        {
            get { return GetValue<ObservableCollection<ListBoxPair<string>>>(); }
            set { SetValue(value); }
        }
        public List<object> SelectedDirections
        {
            get { return GetValue<List<object>>(); }
            set { SetValue(value); }
        }

        internal string GetJson()
        {
            // Serialises the result of GetConfig, so an invalid model produces the text null
            // rather than an exception.
            return Newtonsoft.Json.JsonConvert.SerializeObject(GetConfig());
        }
    }
}
