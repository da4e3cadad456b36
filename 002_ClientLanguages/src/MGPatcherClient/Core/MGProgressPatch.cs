namespace MGPatcherClient.Core
{
    /// <summary>
    /// The patcher's state: the language its texts are shown in.
    /// </summary>
    public class MGProgressPatch
    {
        public static MGProgressPatch instance;

        public Languages language = Languages.English;
    }
}
