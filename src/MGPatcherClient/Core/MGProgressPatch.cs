namespace MGPatcherClient.Core
{
    /// <summary>
    /// The patcher's state: the language its texts are shown in. The instance exists from the start, so
    /// LanguageControll.language can always be read.
    /// </summary>
    public class MGProgressPatch
    {
        public static MGProgressPatch instance = new MGProgressPatch();

        public Languages language = Languages.English;
    }
}
