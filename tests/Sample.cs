/*
 * Runs a complete scan against WMI text handed over in a temp file named by the WMI_DATA
 * environment variable, by default the sample PC's wmi.ini. It can also override one registry
 * value around a test body. Because both the environment variable and the registry are
 * process-wide, test parallelization is turned off for the whole assembly.
 */
using System;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Norvotra.PcCheck.Tests
{
    // 在样本电脑（stubs/sample-pc）或测试自己的 WMI 数据上跑一次完整体检
    internal static class Sample
    {
        public static string Dir
        {
            get
            {
                string d = AppDomain.CurrentDomain.BaseDirectory;
                while (!Directory.Exists(Path.Combine(d, "stubs", "sample-pc"))) d = Path.GetDirectoryName(d.TrimEnd('/', '\\'));
                return Path.Combine(d, "stubs", "sample-pc");
            }
        }

        public static ScanResult Scan(bool sensitive = false, bool quick = true)
        {
            return ScanWith(Ini, sensitive, quick);
        }

        // 换成给定的 WMI 文本；quick 时不做网络探测
        public static ScanResult ScanWith(string wmi, bool sensitive = false, bool quick = true)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, wmi);
            // Process-wide, so the value outlives this scan; each call here sets it anew.
            Environment.SetEnvironmentVariable("WMI_DATA", path);
            // The temp file is deleted even if the scan throws.
            try { return Scanner.ScanAll(null, CancellationToken.None, quick, sensitive); }
            finally { File.Delete(path); }
        }

        public static string Ini { get { return File.ReadAllText(Path.Combine(Dir, "wmi.ini")); } }

        // 临时改一个 LocalMachine 值（null 即删除）再跑 body；只写 test.sh 复制出来的注册表
        public static void WithRegistry(string path, string name, object value, Action body)
        {
            // Fails the test before any write when MONO_REGISTRY_PATH is unset.
            Assert.NotNull(Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH"));
            using (RegistryKey k = Registry.LocalMachine.CreateSubKey(path))
            {
                // A missing value reads as null, so restoring deletes it again instead of writing
                // null.
                object old = k.GetValue(name);
                if (value == null) k.DeleteValue(name, false); else k.SetValue(name, value);
                try { body(); }
                finally { if (old == null) k.DeleteValue(name, false); else k.SetValue(name, old); }
            }
        }
    }
}
