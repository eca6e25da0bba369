/*
 * Copies a ServerV2 barcode configuration into the Connection type member by member: the four
 * reading-direction flags, skew tolerance, length limits and the scan area edges, with no
 * conversion of any value.
 */
using MelnoTec.ERP.Connection.ServerV2;
using MelnoTec.Mapping.Abstractions;
using System.Linq;

namespace MelnoTec.ERP.Connection.Mappers.ServerV2Mapping
{
    [GeneratedMapper(typeof(ServerV2.ERPBarcodeConfig), typeof(ERPBarcodeConfig))]
    internal class ERPBarcodeConfigMapper : TypeMapperBase<ServerV2.ERPBarcodeConfig, ERPBarcodeConfig>
    {
        protected override ERPBarcodeConfig Map(ServerV2.ERPBarcodeConfig source, IMapper mapper)
        {
            if (source is null) return null;
            // BarcodeTypes goes through ToArray, so the result holds its own array and a null list
            // stays null; all other members are plain assignments.
            return new ERPBarcodeConfig()
            {
                BarcodeTypes           = source.BarcodeTypes?.ToArray(),
                LeftToRight            = source.LeftToRight,
                RightToLeft            = source.RightToLeft,
                TopToBottom            = source.TopToBottom,
                BottomToTop            = source.BottomToTop,
                SkewTolerance          = source.SkewTolerance,
                MaxLength              = source.MaxLength,
                MinLength              = source.MinLength,
                AreaTop                = source.AreaTop,
                AreaLeft               = source.AreaLeft,
                AreaBottom             = source.AreaBottom,
                AreaRight              = source.AreaRight
            };
        }
    }
}
