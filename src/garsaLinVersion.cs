namespace RalveLix
{
    public static class garsaLinVersion
    {

        /// <summary>
        /// this is authoritative current project version number that should be used everywhere
        /// there is a copy that must match in the AssemblyInfo.cs for the windows project
        /// </summary>
        public const string CurrentVersion = "5.0.1.0";

        /// <summary>
        /// This is a four-digit text kept apart from CurrentVersion.
        /// </summary>
        public const string MinorUpgradeVersion = "0000";
    }
}
