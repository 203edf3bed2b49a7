using System;

namespace SOLNOTEC.License
{
    public static class SOLNOTECLicenseFiles
    {
        /// <summary>
        /// True when the SOLNOTEC_DEVELOPMENT environment variable is set and not empty.
        /// </summary>
        public static bool isDevelopment()
        {
            return !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("SOLNOTEC_DEVELOPMENT"));
        }
    }
}
