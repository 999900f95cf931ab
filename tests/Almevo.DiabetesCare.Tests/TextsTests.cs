/*
 * Checks that texts follow the current culture, whether read through ILocTechRes or through
 * LocalizedTechnicalTextsService, and that the chosen language is saved in settings.
 */
using Almevo.DiabetesCare.DomainModel.Repositories;
using Almevo.DiabetesCare.Globalization;
using Xunit;

namespace Almevo.DiabetesCare.Tests
{
    public class TextsTests : DatabaseTest, ILocTechRes
    {
        [Fact]
        public void TextsFollowTheChosenLanguage()
        {
            try
            {
                GlobalizationService.CurrentCultureName = "en-US";
                Assert.Equal("Settings", this.Loc("TxtSettings"));

                GlobalizationService.CurrentCultureName = "pl-PL";
                Assert.Equal("Ustawienia", LocalizedTechnicalTextsService.Loc("TxtSettings"));
                // Kept for the next start.
                Assert.Equal("pl-PL", new SettingsRepository(Factory).GetKey("Language"));
            }
            finally
            {
                // Restores English so later tests read English texts.
                GlobalizationService.CurrentCultureName = "en-US";
            }
        }
    }
}
