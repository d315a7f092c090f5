namespace TELSAZO.Palette.Automation
{
    //this interface should bring us some standardisation when testing back in
    // XP days the packager only built for Adobe CS4 or whatever it was deployed to.
    // Here we are covered for various PS versions
    interface IGraphicsInterop
    {
        /// <summary>
        /// Shared contract for each supported Photoshop version; the out message carries the result
        /// text for the caller.
        /// </summary>
        bool ProcessFile(QueueJob job, out string message);
        bool ProcessFile(string working_file_path, string template_file_path, int dpi, int pixel_width, int pixel_height, out string message);
        bool ExportImage(string working_file_path, string format);
        /// <summary>
        /// purge_unassigned controls whether layers without a mapping are removed when building the
        /// template.
        /// </summary>
        bool BuildTemplate(string source_psd_file_path, string target_psdt_file_path, bool purge_unassigned, out string message);
        bool Purge();
        bool IsAvailable();
    }
}
