using MelnoTec.Common.WPF;
using Xunit;

namespace Program.Tests.WPF
{
    public class IconsTests
    {
        [Fact]
        public void RegisteredIconsAreFoundByNameAndAlternativeName()
        {
            Assert.True(Icons.SystemIcons.ContainsKey(MelnoTec.SME.Icon.ExclamationMark));

            var icon = new IconInfo("custom.test") { AlternativeNames = new[] { "custom.alias" }, Path = "M 0,0 L 1,1" };
            Icons.RegisterCustomIcon(icon);
            // Same checks identity, so the registry must keep the given instance rather than a
            // copy.
            Assert.Same(icon, Icons.CustomIcons["custom.test"]);
            // Aliases live in a separate dictionary, so registering must fill both maps.
            Assert.Same(icon, Icons.CustomIconsAlternativeName["custom.alias"]);

            // A second icon under the same name replaces the first.
            var replacement = new IconInfo("custom.test");
            Icons.RegisterCustomIcon(replacement);
            Assert.Same(replacement, Icons.CustomIcons["custom.test"]);
        }
    }
}
