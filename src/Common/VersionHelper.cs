using System;
using System.Configuration;
using System.Linq;

namespace Common
{
    public static class VersionHelper
    {
        /// <summary>
        /// Lowest mobile app version code that a database build accepts. The appSetting
        /// MinimalMobileVersions lists "build=versionCode" pairs separated by ';'; the pair with
        /// the highest build not above buildNo applies, and 0 (any version) when none does.
        /// </summary>
        public static int getMinimalMobileVersion(int buildNo)
        {
            var pairs = (ConfigurationManager.AppSettings["MinimalMobileVersions"] ?? "")
                .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split('='))
                .Select(p => new { build = int.Parse(p[0].Trim()), code = int.Parse(p[1].Trim()) });
            var match = pairs.Where(p => p.build <= buildNo).OrderByDescending(p => p.build).FirstOrDefault();
            return match == null ? 0 : match.code;
        }
    }
}
