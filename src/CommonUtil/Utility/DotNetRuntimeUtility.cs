using System;

namespace PELDERIX.CommonUtil.Utility
{
    public static class DotNetRuntimeUtility
    {
        /// <summary>
        /// True when the running CLR's major version is 2.
        /// </summary>
        public static bool CheckCLR2()
        {
            return Environment.Version.Major == 2;
        }
    }
}
