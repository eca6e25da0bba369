/*
 * Deserializes a stored JSON list of format conditions with the plug-in's serializer settings and
 * checks what an older layout yields.
 */
using System.Collections.Generic;
using MelnoTec.DMS.ClientPlugin.ERP;
using Newtonsoft.Json;
using Xunit;

namespace Program.Tests.ErpPlugin
{
    /// <summary>
    /// A view's stored format conditions as a layout loads them (FormatConditionBaseWrapper through
    /// ConditionalWrapper.SerialisationSettings).
    /// </summary>
    public class FormatConditionTests
    {
        [Fact]
        public void AnOldLayout_WithAnExpressionOnlyCondition_Loads()
        {
            // The entry has ConditionType 2, an expression and ApplyToRow, but no Version.
            var list = JsonConvert.DeserializeObject<List<FormatConditionBaseWrapper>>(
                "[{\"ConditionType\":2,\"Expression\":\"[Amount] > 100\",\"ApplyToRow\":true}]", ConditionalWrapper.SerialisationSettings);
            Assert.Equal("[Amount] > 100", list[0].Expression.Value);
            // An entry loaded without a Version must come out at CurrentVersion.
            Assert.Equal(FormatConditionBaseWrapper.CurrentVersion, list[0].Version);
        }
    }
}
