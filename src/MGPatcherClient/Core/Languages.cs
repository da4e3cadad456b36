namespace MGPatcherClient.Core
{
    /// <summary>
    /// The patcher's languages; LanguageControll picks the texts of the chosen one.
    /// </summary>
    public enum Languages
    {
        English,
        Russian,
        French,
        German,
        Turkish,
        Spanich
    }
}
