/*
 * Reads the running CLR's major version: a system version string such as "v4.0.30319" splits to
 * "v4", drops its first character and parses to 4.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Selnevel.Common.Tools
{
    public class CLRInfo
    {
        public static int GetRuntimeMajorVersion()
        {
            var versionStringArray = RuntimeEnvironment.GetSystemVersion().Split('.');
            var clrMajorVersion = versionStringArray[0].Remove(0, 1);
            return int.Parse(clrMajorVersion);
        }
    }
}
