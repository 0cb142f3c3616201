/*
 * Reads a network adapter's jumbo packet setting, in bytes, from the registry. The public method
 * tries the 64-bit registry view and then the 32-bit one. In each view it scans the subkeys of the
 * class key under HKLM and picks the adapter whose NetCfgInstanceId matches. It then reads that
 * adapter's first value whose name contains "jumbo" and turns a DWORD, QWORD or text value into a
 * byte count. Nothing is cached, so each call reads the registry again.
 */
using System;
using System.Globalization;
using System.Linq;
using Microsoft.Win32;

namespace velvaLix
{
    public static class JumboReader
    {
        private const string ClassGuid       = "{4d36e972-e325-11ce-bfc1-08002be10318}";
        private const string ClassKeyPath    = @"SYSTEM\CurrentControlSet\Control\Class\" + ClassGuid;

        /// <summary>
        /// 用 NetCfgInstanceId 匹配网卡，返回其 jumbo 参数值（字节）。
        /// 返回 null = 未找到或无法解析。
        /// </summary>
        public static long? GetJumboPacketBytesByInstanceId(string netCfgInstanceId)
        {
            if (string.IsNullOrWhiteSpace(netCfgInstanceId)) return null;

            // The 32-bit view is read only when the 64-bit view yields null, either because no
            // adapter matched or because its jumbo value could not be parsed.
            foreach (var view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
            {
                var v = GetJumboPacketFromView(view, netCfgInstanceId);
                if (v.HasValue) return v;
            }

            return null;
        }

        private static long? GetJumboPacketFromView(RegistryView view, string netCfgInstanceId)
        {
            using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, view))
            using (var classKey = baseKey.OpenSubKey(ClassKeyPath))
            {
                if (classKey == null) return null;
                foreach (var subKeyName in classKey.GetSubKeyNames())
                {
                    // Subkeys such as Properties deny read access to non-administrators; they
                    // are skipped like an adapter that does not match.
                    RegistryKey nicKey;
                    try { nicKey = classKey.OpenSubKey(subKeyName); }
                    catch (System.Security.SecurityException) { continue; }
                    using (nicKey)
                    {
                        if (!IsTargetNic(nicKey, netCfgInstanceId)) continue;

                        // The first matching subkey ends the search in this view, even when its
                        // result is null, so later subkeys are never examined.
                        return GetJumboPacketFromNic(nicKey);
                    }
                }
            }
            return null;
        }

        private static bool IsTargetNic(RegistryKey nicKey, string netCfgInstanceId)
        {
            if (nicKey == null) return false;

            // 按 NetCfgInstanceId 匹配（不区分大小写）。
            var instanceId = nicKey.GetValue("NetCfgInstanceId") as string;
            return string.Equals(instanceId, netCfgInstanceId, StringComparison.OrdinalIgnoreCase);
        }

        private static long? GetJumboPacketFromNic(RegistryKey nicKey)
        {
            // 仅取第一个包含 "jumbo" 的值名。
            long? best = null;
            foreach (var valueName in nicKey.GetValueNames())
            {
                if (!IsJumboValueName(valueName)) continue;
                TryUpdateBestJumboValue(nicKey, valueName, ref best);
                // The loop stops at the first name containing "jumbo" whether or not it parsed, so
                // a value that cannot be parsed gives null even when a later jumbo value would
                // parse.
                break;
            }
            return best;
        }

        private static bool IsJumboValueName(string valueName)
        {
            return !string.IsNullOrEmpty(valueName) && valueName.IndexOf("jumbo", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static void TryUpdateBestJumboValue(RegistryKey nicKey, string valueName, ref long? best)
        {
            // Any exception, such as a value removed between the two reads or a Convert overflow,
            // is swallowed and leaves best unchanged.
            try
            {
                var kind = nicKey.GetValueKind(valueName);
                var raw = nicKey.GetValue(valueName);
                var parsed = ParseBytes(raw, kind);
                if (!parsed.HasValue) return;

                if (!best.HasValue || parsed.Value > best.Value)
                    best = parsed.Value;
            }
            catch { }
        }

        private static long? ParseBytes(object raw, RegistryValueKind kind)
        {
            if (raw == null) return null;

            switch (kind)
            {
                case RegistryValueKind.DWord:
                    // Read as unsigned, so DWORD values above int.MaxValue stay positive in the
                    // long.
                    return Convert.ToUInt32(raw);
                case RegistryValueKind.QWord:
                    return Convert.ToInt64(raw);
                case RegistryValueKind.String:
                case RegistryValueKind.ExpandString:
                    return ParseBytesFromString(raw as string);
                case RegistryValueKind.MultiString:
                    var arr = raw as string[];
                    if (arr == null || arr.Length == 0) return null;
                    // The -1 start and the "> 0" check mean an array whose entries are all zero or
                    // unparsable returns null; for example, {"4088", "9014"} returns 9014.
                    long maxBytes = -1;
                    foreach (var item in arr)
                    {
                        var b = ParseBytesFromString(item);
                        if (b.HasValue && b.Value > maxBytes) maxBytes = b.Value;
                    }
                    return maxBytes > 0 ? maxBytes : (long?)null;
                default:
                    return null;
            }
        }

        private static long? ParseBytesFromString(string s)
        {
            if (string.IsNullOrWhiteSpace(s)) return null;
            var t = s.Trim().ToUpperInvariant();
            decimal value;
            // Everything but digits, dots and commas is dropped, and commas are then removed as
            // thousands separators. For example, "1,514 Bytes" parses as 1514, and text with no
            // digits fails and returns null.
            if (!decimal.TryParse(new string(t.Where(ch => char.IsDigit(ch) || ch == '.' || ch == ',').ToArray()).Replace(",", ""),
                NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out value))
                return null;

            // Upper-casing makes "kb" match as well. For example, "1.5 KB" gives 1536, "9KB" gives
            // 9216, and a string with no unit is taken as bytes.
            if (t.Contains("KB")) return (long)Math.Round(value * 1024m);
            if (t.Contains("MB")) return (long)Math.Round(value * 1024m * 1024m);
            return (long)Math.Round(value);
        }
    }
}
