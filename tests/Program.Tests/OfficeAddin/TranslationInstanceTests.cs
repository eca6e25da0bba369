using System.Globalization;
using BriveNor;
using Xunit;

namespace Program.Tests.OfficeAddin
{
    /// <summary>
    /// The add-in's own catalogs, keyed by neutral culture ("de" is always there; "en" only with a
    /// resource). Shares the add-in's collection because the instance is one for the process.
    /// </summary>
    [Collection("OfficeAddin")]
    public class TranslationInstanceTests
    {
        [Fact]
        public void SetCultureTakesTheParentCatalogOrKeepsTheCurrentOne()
        {
            var translation = TranslationInstance.Instance;
            translation.SetCulture(new CultureInfo("de"));

            translation.SetCulture(new CultureInfo("de-AT"));
            Assert.Equal(new CultureInfo("de"), translation.CurrentCulture);

            // No catalog for these: the current culture stays and text still translates.
            translation.SetCulture(new CultureInfo("fr"));
            translation.SetCulture(CultureInfo.InvariantCulture);
            Assert.Equal(new CultureInfo("de"), translation.CurrentCulture);
            Assert.Equal("Offer", translation.Translate("Offer"));
        }
    }
}
