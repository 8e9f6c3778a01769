using System.Linq;
using Pos_dk.Enums;
using Pos_dk.Helper;
using Xunit;

namespace Pos_dk.Tests
{
    public class EnumExtensionsTests
    {
        // A new user's rights list gives each menu (1 to 15 but 7 and 13) the icon named in its
        // Display attribute.
        [Fact]
        public void GetDisplayName_GivesEveryMenuOfTheUserRightsItsIcon()
        {
            var icons = Enumerable.Range(1, 15).Where(i => i != 7 && i != 13)
                .Select(i => ((SupportedMenus)i).GetDisplayName()).ToList();

            Assert.DoesNotContain(icons, string.IsNullOrEmpty);
            Assert.Equal("CartOutline", SupportedMenus.Sale.GetDisplayName());
        }
    }
}
