/*
 * Loads the chart resource dictionary from its XAML and hands out one cached instance per thread
 * through the static Resources property.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace MelnoTec.DMS.ClientPlugin.ERP.Chart.Templates
{
    /// <summary>
    /// Logik für ChartTemplates.xaml
    /// </summary>
    public partial class ChartTemplates : ResourceDictionary
        {
        #region member

        /// <summary>
        /// ThreadStatic gives each thread its own cache, so the first read on any thread creates a
        /// new instance there.
        /// </summary>
        [ThreadStatic]
        private static ResourceDictionary s_resource;

        #endregion

        #region ctor

        public ChartTemplates()
            {
            InitializeComponent();
            }

        #endregion

        public static ResourceDictionary Resources
            {
            get
                {
                if (s_resource == null)
                    s_resource = new ChartTemplates();

                return s_resource;
				}
	        }
        }
	}
