/*
 * Rewrites one key in one section of config.ini, the file beside the executable. It reads the
 * whole file into a list of lines, edits that list in memory and writes every line back in the
 * system default encoding.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace AutoUpdate
{
    /// <summary>
    /// 读写程序旁边的 config.ini
    /// </summary>
    public static class InIFileHelper
    {
        /// <summary>
        /// 在 [section] 下写 key=value,没有文件或节时新建,其他行不变
        /// </summary>
        public static void write_ini(string key, string value, string section)
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.ini");
            List<string> lines = File.Exists(path) ? File.ReadAllLines(path, Encoding.Default).ToList() : new List<string>();
            string line = key + "=" + value;
            // Headers match after trimming, so " [App] " counts, and the first matching header
            // wins.
            int start = lines.FindIndex(l => l.Trim() == "[" + section + "]");
            if (start < 0)
            {
                lines.Add("[" + section + "]");
                lines.Add(line);
            }
            else
            {
                // The section ends at the next line that starts with "[", or at the end of the
                // list; with [App] at 0 and [Other] at 3, end is 3.
                int end = lines.FindIndex(start + 1, l => l.Trim().StartsWith("["));
                if (end < 0)
                {
                    end = lines.Count;
                }
                // Only the section body is searched (count end-start-1); a line without "="
                // compares its whole trimmed text with key.
                int index = lines.FindIndex(start + 1, end - start - 1, l => l.Split('=')[0].Trim() == key);
                if (index < 0)
                {
                    // Inserting at end puts a new key just before the next header, which keeps it
                    // inside the section.
                    lines.Insert(end, line);
                }
                else
                {
                    lines[index] = line;
                }
            }
            File.WriteAllLines(path, lines, Encoding.Default);
        }
    }
}
