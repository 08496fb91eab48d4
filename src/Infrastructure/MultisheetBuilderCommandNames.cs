namespace GarroRen.Infrastructure
{
    /// <summary>Single place for AutoCAD command names.</summary>
    internal static class MultisheetBuilderCommandNames
    {
        /// <summary>
        /// Each value is a command typed at the AutoCAD prompt; renaming one changes it for users.
        /// </summary>
        public const string Main = "MULTISHEETBUILDER";
        public const string Help = "MULTISHEETBUILDERHELP";
        public const string Info = "MULTISHEETBUILDERINFO";
        public const string License = "MULTISHEETBUILDERLICENSE";
    }
}
