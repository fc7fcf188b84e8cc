using System;

namespace Alvotor.Utilities.Machine
{
    public enum OS
    {
        Windows,
        Unix,
        MacOSX,
        Xbox,
        Unknown
    }

    public static class Platform
    {
        public static OS GetOS()
        {
            switch (Environment.OSVersion.Platform)
            {
                case PlatformID.Win32S:
                case PlatformID.Win32Windows:
                case PlatformID.Win32NT:
                case PlatformID.WinCE:
                    return OS.Windows;
                case PlatformID.Unix:
                    return OS.Unix;
                case PlatformID.MacOSX:
                    return OS.MacOSX;
                case PlatformID.Xbox:
                    return OS.Xbox;
                default:
                    return OS.Unknown;
            }
        }
    }
}
