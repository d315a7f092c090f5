using System;

using TELSAZO.Palette.Language;

namespace TELSAZO.Palette.Extensions
{
    public static class Enum_ExtensionMethods
    {
        // this is an informal wrapper around .ToString() that
        // attempts to find a translation based on the current
        // UI culture of the calling thread

        public static string GetCultureAwareDescription(this Enum value)
        {
            // The resource key is the enum's full type name, an underscore and the member name, so
            // renaming either breaks the lookup.
            var key = string.Format("{0}_{1}", value.GetType().FullName, value);

            try
            {
                // A missing resource gives null and falls back to the member name; any lookup
                // exception falls back the same way.
                return strings.ResourceManager.GetString(key, System.Threading.Thread.CurrentThread.CurrentUICulture)
                    ?? string.Format("{0}", value);
            }
            catch
            {
                return string.Format("{0}", value);
            }
        }
    }
}
