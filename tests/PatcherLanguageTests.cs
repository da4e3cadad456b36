/*
 * Checks, once per language value, that LanguageControll.language returns the class matching the
 * language set on the MGProgressPatch instance.
 */
using MGPatcherClient.ClientLanguages;
using MGPatcherClient.Core;
using Xunit;

public class PatcherLanguageTests
{
    [Theory]
    [InlineData(Languages.English, typeof(English))]
    [InlineData(Languages.Russian, typeof(Russian))]
    [InlineData(Languages.French, typeof(France))]
    [InlineData(Languages.German, typeof(German))]
    [InlineData(Languages.Turkish, typeof(Turkish))]
    [InlineData(Languages.Spanich, typeof(Spanich))]
    public void LanguageGivesTheClassOfTheChosenLanguage(Languages chosen, System.Type expected)
    {
        // A fresh instance per case, so only the chosen language decides which class comes back.
        MGProgressPatch.instance = new MGProgressPatch { language = chosen };
        Assert.IsType(expected, LanguageControll.language);
    }
}
