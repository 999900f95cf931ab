using Almevo.DiabetesCare.Globalization;
using Xunit;

namespace Almevo.DiabetesCare.Tests
{
    public class TextsTests : ILocTechRes
    {
        [Fact]
        public void TextsFollowTheChosenLanguage()
        {
            GlobalizationService.CurrentCultureName = "en-US";
            Assert.Equal("Settings", this.Loc("TxtSettings"));

            GlobalizationService.CurrentCultureName = "pl-PL";
            Assert.Equal("pl-PL", GlobalizationService.CurrentCultureName);
            Assert.Equal("Ustawienia", LocalizedTechnicalTextsService.Loc("TxtSettings"));
        }
    }
}
