// Stand-in for the LicenseSpring licensing SDK: the members the plug-in's licensing calls. Its
// licence server can't be had here, so every activation is refused and there is never a licence.
using System;

namespace LicenseSpring
{
    public class LicenseSpringException : Exception
    {
        public LicenseSpringException(string message) : base(message) { }
    }

    public class Configuration
    {
        public Configuration(string apiKey, string sharedKey, string productCode, string appName, string appVersion)
        {
            ProductCode = productCode; AppName = appName; AppVersion = appVersion;
        }
        public string ProductCode { get; }
        public string AppName { get; }
        public string AppVersion { get; }
    }

    public class LicenseID
    {
        LicenseID(string key) { Key = key; }
        public string Key { get; }
        public static LicenseID FromKey(string key) => new LicenseID(key);
    }

    public interface ILicense
    {
        string Key { get; }
        bool IsValid();
        bool Deactivate(bool removeLocalData);
    }

    public class LicenseManager
    {
        static readonly LicenseManager _instance = new LicenseManager();
        Configuration _configuration;

        public static LicenseManager GetInstance() => _instance;
        public bool IsInitialized() => _configuration != null;
        public void Initialize(Configuration configuration) => _configuration = configuration;

        /// <summary>There is no licence on this machine: nothing was ever activated.</summary>
        public ILicense CurrentLicense() => null;

        /// <summary>The licence server refuses every key.</summary>
        public ILicense ActivateLicense(LicenseID licenseId)
        {
            if (!IsInitialized()) throw new LicenseSpringException("The licence manager is not initialised.");
            throw new LicenseSpringException($"The licence server refused key {licenseId.Key} for {_configuration.ProductCode}.");
        }
    }
}
