// 替身：Windows 的 System.Management（WMI）在 Mono 下不可用（会抛 NotImplementedException）。
// 这里只有体检程序调用的成员。查询 “SELECT … FROM 类 [WHERE 属性 = '值']” 的答案来自环境变量
// WMI_DATA 指向的文本文件，每次查询都重新读取：每个 [类名] 行开始一个实例，其后 “属性=值” 行
// 给出属性（值为空即 null，# 开头为注释）。没有 WMI_DATA 时，每个类都没有实例。
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementBaseObject
    {
        internal Dictionary<string, object> Properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public object this[string propertyName]
        {
            get
            {
                object v;
                // An unknown property gives null in this stub, unlike System.Management, which
                // throws a ManagementException.
                return Properties.TryGetValue(propertyName, out v) ? v : null;
            }
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private List<ManagementBaseObject> _items;

        internal ManagementObjectCollection(List<ManagementBaseObject> items) { _items = items; }

        public IEnumerator GetEnumerator() { return _items.GetEnumerator(); }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private static readonly Regex QueryPattern = new Regex(
            @"^\s*SELECT\s+.+?\s+FROM\s+(\w+)(?:\s+WHERE\s+(\w+)\s*=\s*'?([^']*?)'?)?\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);

        private string _query;

        // 命名空间在替身里不区分：类名在样本文件中唯一
        public ManagementObjectSearcher(string scope, string queryString) { _query = queryString; }

        public ManagementObjectCollection Get()
        {
            Match m = QueryPattern.Match(_query);
            if (!m.Success) throw new ArgumentException("不支持的 WMI 查询：" + _query);
            string cls = m.Groups[1].Value;
            List<ManagementBaseObject> result = new List<ManagementBaseObject>();
            foreach (ManagementBaseObject mo in Load())
            {
                if (!string.Equals((string)mo["__CLASS"], cls, StringComparison.OrdinalIgnoreCase)) continue;
                if (m.Groups[2].Success)
                {
                    object v = mo[m.Groups[2].Value];
                    if (v == null || !string.Equals(v.ToString(), m.Groups[3].Value, StringComparison.OrdinalIgnoreCase)) continue;
                }
                result.Add(mo);
            }
            return new ManagementObjectCollection(result);
        }

        private static List<ManagementBaseObject> Load()
        {
            List<ManagementBaseObject> all = new List<ManagementBaseObject>();
            string path = Environment.GetEnvironmentVariable("WMI_DATA");
            if (string.IsNullOrEmpty(path)) return all;
            ManagementBaseObject cur = null;
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    cur = new ManagementBaseObject();
                    cur.Properties["__CLASS"] = line.Substring(1, line.Length - 2).Trim();
                    all.Add(cur);
                    continue;
                }
                int eq = line.IndexOf('=');
                if (cur == null || eq <= 0) continue;
                string value = line.Substring(eq + 1).Trim();
                // Every value is kept as a string or null, whereas real WMI returns typed values
                // such as integers or booleans.
                cur.Properties[line.Substring(0, eq).Trim()] = value.Length == 0 ? null : value;
            }
            return all;
        }

        /// <summary>
        /// Does nothing in this stub, unlike the real searcher, whose Dispose comes from Component.
        /// </summary>
        public void Dispose() { }
    }
}
