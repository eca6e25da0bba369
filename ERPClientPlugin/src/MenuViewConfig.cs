/*
 * Holds preview layout settings that are serialized to JSON, including only the members marked
 * JsonProperty. Both size factors start at 40, so when Json.NET populates a new instance from JSON
 * that lacks them, they keep 40.
 */
using MelnoTec.Common;
using Newtonsoft.Json;
namespace MelnoTec.DMS.ClientPlugin.ERP
{
    [JsonObject(MemberSerialization.OptIn)]
    public class MenuViewConfig
    {

        private int mPreviewMode;

        [JsonProperty]
        public int PreviewMode
        {
            get { return mPreviewMode; }
            set { mPreviewMode = value; }
        }

        private double mPreviewWidthFactor = 40;

        [JsonProperty]
        public double PreviewWidthFactor 
        { 
            get { return mPreviewWidthFactor; }
            set { mPreviewWidthFactor = value; } 
        }

        private double mPreviewHeightFactor = 40;

        [JsonProperty]
        public double PreviewHeightFactor 
        { 
            get { return mPreviewHeightFactor; }
            set { mPreviewHeightFactor = value; } 
        }

    }
}
