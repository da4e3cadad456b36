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
        MGProgressPatch.instance = new MGProgressPatch { language = chosen };
        Assert.IsType(expected, LanguageControll.language);
    }

    [Fact]
    public void AChangeOfLanguageShowsAtTheNextRead()
    {
        MGProgressPatch.instance = new MGProgressPatch { language = Languages.English };
        Assert.Equal("Checking version", LanguageControll.language.CheckVersion);
        MGProgressPatch.instance.language = Languages.Turkish;
        Assert.Equal("Sürüm denetleniyor", LanguageControll.language.CheckVersion);
        MGProgressPatch.instance.language = Languages.Spanich;
        Assert.Equal("Descargando archivo ", LanguageControll.language.DownloadingFile);
    }
}
