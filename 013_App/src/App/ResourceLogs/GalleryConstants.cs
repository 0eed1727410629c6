namespace App.ResourceLogs
{
    /// <summary>
    /// Names of the object galleries' lists. The project's own objects form the list the gallery
    /// shows first (ckp).
    /// </summary>
    internal static class GalleryConstants
    {
        public const string ProjectListName = "Project";

        public const string ckp = ProjectListName;
    }
}
