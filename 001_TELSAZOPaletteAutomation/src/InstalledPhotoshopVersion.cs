/*
 * Holds a version string, application path and bit string describing one installation.
 */
namespace TELSAZO.Palette.Automation
{
    struct InstalledPhotoshopVersion
    {
        public string Version { get; set; }
        public string ApplicationPath { get; set; }
        public string Bit { get; set; }
    }
}
