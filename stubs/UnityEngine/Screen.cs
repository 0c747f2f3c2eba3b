// Stand-in for UnityEngine.Screen, SleepTimeout and SystemInfo: the device the game runs on.
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get { return 1920; } }
        public static int height { get { return 1080; } }
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    // The machine's own figures; there is no graphics card, so its memory is 0.
    public static class SystemInfo
    {
        public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
        public static int graphicsMemorySize { get { return 0; } }
        public static int processorCount { get { return Environment.ProcessorCount; } }

        public static int processorFrequency
        {
            get
            {
                if (!File.Exists("/proc/cpuinfo")) return 0;
                Match m = Regex.Match(File.ReadAllText("/proc/cpuinfo"), @"cpu MHz\s*:\s*(\d+)");
                return m.Success ? int.Parse(m.Groups[1].Value) : 0;
            }
        }
    }
}
