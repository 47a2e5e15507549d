namespace Alvetro.DBIO
{
    /// <summary>
    /// Switches for special customer workflows, set from the program's hidden "hacks" settings.
    /// </summary>
    public static class hacks
    {
        public static bool no_crs_mismatch_dialog;
        public static bool no_file_already_exists_message;
        public static bool jeffs_scale_hack;
        public static bool convert_backscatter_to_db;
    }
}
