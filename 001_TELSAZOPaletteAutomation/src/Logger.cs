/*
 * Exposes one shared Rollbar logger, configured with the token stored in application settings.
 */
using Rollbar;

namespace TELSAZO.Palette.Automation
{
    static class Logger
    {
        static IRollbar log;

        public static IRollbar Log
        {
            get
            {
                // Configuration runs on first access only; later reads reuse the stored instance.
                if (log == null)
                {
                    log = RollbarLocator.RollbarInstance.Configure(
                        new RollbarLoggerConfig(Properties.Settings.Default.RollbarToken.ToString()));
                }

                return log;
            }
        }
    }
}
