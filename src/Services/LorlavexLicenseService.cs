/*
 * Activates and rechecks a license key against a remote HTTP JSON service and caches the last
 * confirmation in a per-user key=value file. Activate normalizes the key and posts it to the
 * activate endpoint; on success, Save records the serial, the confirmation time in UTC, the expiry
 * and a hash signature. CheckStored reads that file back through Load. It allows use without
 * network inside a 12-hour window; otherwise it posts to the validate endpoint, falls back to a
 * 7-day offline grace when the service is unreachable, and rewrites the file after success. Load
 * keeps the confirmation time only if the signature, which includes this machine's device id,
 * still matches.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace GarroRen.Services
{
    /// <summary>
    /// Result of checking a license key against this machine.
    /// </summary>
    public sealed class LicenseResult
    {
        public bool IsAllowed { get; set; }
        public string Code { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// Expiry text in yyyy-MM-dd form as read by IsPast and DaysUntil; empty when unknown.
        /// </summary>
        public string ExpiresAt { get; set; }
        /// <summary>
        /// From the server's days_left, or computed from ExpiresAt on the cached and offline paths;
        /// 0 when unknown or past.
        /// </summary>
        public int DaysLeft { get; set; }
        /// <summary>
        /// True for network errors, 5xx replies, empty bodies and bodies without an "ok" field.
        /// </summary>
        public bool Offline { get; set; }
    }

    /// <summary>
    /// A previously activated key, kept as a small key=value text file in the user's local application data.
    /// The signature is only there to stop casual editing of the file; the key itself is re-checked online.
    /// </summary>
    public sealed class LicenseState
    {
        public string Serial { get; set; }
        public DateTime? LastOkUtc { get; set; }   // set only when the server confirmed the key
        public string ExpiresAt { get; set; }
    }

    /// <summary>
    /// Activation and verification of a license key against the vendor's licensing service.
    /// Device id = SHA-256 of HKLM\SOFTWARE\Microsoft\Cryptography\MachineGuid.
    /// </summary>
    public static class LorlavexLicenseService
    {
        public const string ProductSlug = "garroren";

        public const string ProductUrl = "https://licensing.example/p/garroren/";

        public const string AccountUrl = "https://licensing.example/account/";

        private const string ApiBase = "https://licensing.example/wp-json/licensing/v1/";

        /// <summary>
        /// Compared with TotalDays using &lt;=, so a confirmation exactly 7.0 days old still
        /// qualifies.
        /// </summary>
        private const int OfflineGraceDays = 7;

        //While online the key is re-checked every 12 h; within OfflineGraceDays of the last confirmation a machine without internet keeps working.

        private const int RecheckHours = 12;

        /// <summary>
        /// Returns null when the file is missing, has no serial, or reading fails; a state whose
        /// signature fails is still returned, but with LastOkUtc null, which forces CheckStored
        /// online.
        /// </summary>
        public static LicenseState Load()
        {
            try
            {
                var path = StatePath();
                if (!File.Exists(path))
                {
                    return null;
                }

                string serial = null;
                string lastOk = null;
                string expires = null;
                string sig = null;
                foreach (var line in File.ReadAllLines(path))
                {
                    var eq = line.IndexOf('=');
                    // Skips lines without '=' and lines starting with it; the value keeps
                    // everything after the first '=', and a repeated key overwrites the earlier
                    // one.
                    if (eq <= 0)
                    {
                        continue;
                    }
                    var key = line.Substring(0, eq);
                    var value = line.Substring(eq + 1);
                    if (key == "serial")
                    {
                        serial = value;
                    }
                    else if (key == "last_ok")
                    {
                        lastOk = value;
                    }
                    else if (key == "expires")
                    {
                        expires = value;
                    }
                    else if (key == "sig")
                    {
                        sig = value;
                    }
                }

                if (string.IsNullOrWhiteSpace(serial))
                {
                    return null;
                }

                var state = new LicenseState { Serial = serial, ExpiresAt = expires ?? "" };
                DateTime lastOkUtc;
                // The signature is recomputed from the exact strings read, in Save's order, so any
                // edit to serial, last_ok or expires drops the confirmation.
                if (sig != null && sig == Sign(serial, lastOk ?? "", expires ?? "")
                    && DateTime.TryParse(lastOk, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out lastOkUtc))
                {
                    // RoundtripKind keeps the UTC marker written by the "o" format, so this
                    // conversion does not shift the time.
                    lastOkUtc = lastOkUtc.ToUniversalTime();
                    //A confirmation time more than 5 minutes in the future is ignored.
                    if (lastOkUtc <= DateTime.UtcNow.AddMinutes(5))
                    {
                        state.LastOkUtc = lastOkUtc;
                    }
                }
                return state;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// After deletion, CheckStored returns the "missing" denial until a key is activated again.
        /// </summary>
        public static void Forget()
        {
            try
            {
                var path = StatePath();
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch
            {
                //Best effort.
            }
        }

        /// <summary>
        /// Example: confirmed 5 hours ago with an unexpired date, it returns "valid" with no
        /// network call; at 12 hours or more, it asks the server.
        /// </summary>
        public static LicenseResult CheckStored()
        {
            var state = Load();
            if (state == null)
            {
                return Deny("missing", "Activate Multisheet Builder with the key from your talrebex account.");
            }

            // IsPast treats an empty or unparseable expiry as not past, so a missing date does not
            // block the cached path.
            if (state.LastOkUtc.HasValue
                && (DateTime.UtcNow - state.LastOkUtc.Value).TotalHours < RecheckHours
                && !IsPast(state.ExpiresAt))
            {
                return new LicenseResult
                {
                    IsAllowed = true,
                    Code = "valid",
                    Message = "Key active.",
                    ExpiresAt = state.ExpiresAt,
                    DaysLeft = DaysUntil(state.ExpiresAt),
                };
            }

            // A denial from the server leaves the stored file unchanged.
            var result = Call("validate", state.Serial);
            if (result.Offline)
            {
                if (state.LastOkUtc.HasValue
                    && (DateTime.UtcNow - state.LastOkUtc.Value).TotalDays <= OfflineGraceDays
                    && !IsPast(state.ExpiresAt))
                {
                    // Days left of grace, e.g. 3.6 days since confirmation gives 7 - 3 = 4; at 7.0
                    // days it gives 0, raised to 1. DaysLeft below reports days to expiry instead.
                    var daysLeft = Math.Max(1, OfflineGraceDays - (int)(DateTime.UtcNow - state.LastOkUtc.Value).TotalDays);
                    result.IsAllowed = true;
                    result.Code = "offline";
                    result.ExpiresAt = state.ExpiresAt;
                    result.DaysLeft = DaysUntil(state.ExpiresAt);
                    result.Message = "Working offline. Connect to the internet within " + daysLeft + " day(s) to keep using the key.";
                    return result;
                }
                // Outside the grace window the result stays not allowed with Code "offline".
                result.Message = "Could not reach licensing.example to check the key. Connect to the internet and try again.";
                return result;
            }

            if (result.IsAllowed)
            {
                // Saving stamps the confirmation as now, restarting both the 12-hour and 7-day
                // windows, and stores the server's expiry, which may be empty.
                Save(state.Serial, result.ExpiresAt);
            }
            return result;
        }

        public static LicenseResult Activate(string serial)
        {
            serial = Normalize(serial);
            // Keys shorter than 8 characters after normalization are refused without contacting
            // the service.
            if (serial.Length < 8)
            {
                return Deny("invalid", "Paste the full key, for example AX-XXXXXXXX-XXXXXXXX.");
            }

            var result = Call("activate", serial);
            if (result.Offline)
            {
                result.Message = "Could not reach licensing.example. Check the internet connection and try again.";
            }
            if (result.IsAllowed)
            {
                Save(serial, result.ExpiresAt);
            }
            return result;
        }

        public static string Normalize(string serial)
        {
            // Example: " ax-12ab cd " becomes "AX-12ABCD"; inner spaces and any character outside
            // A-Z, 0-9 and '-' are dropped, and null yields "".
            return Regex.Replace((serial ?? "").Trim().ToUpperInvariant(), "[^A-Z0-9-]", "");
        }

        /// <summary>
        /// Activates or verifies a key online. IsAllowed=false means never / suspended / expired; Offline=true only for network failures.
        /// </summary>
        private static LicenseResult Call(string endpoint, string serial)
        {
            var clientVersion = typeof(LorlavexLicenseService).Assembly.GetName().Version.ToString(3);
            // The body is assembled by hand, with every value passed through Json for escaping.
            var payload =
                "{\"serial\":" + Json(serial) +
                ",\"site_id\":" + Json(DeviceId()) +
                ",\"site_url\":" + Json(DeviceLabel()) +
                ",\"product\":" + Json(ProductSlug) +
                ",\"version\":" + Json(clientVersion) + "}";

            string json;
            try
            {
                using (var http = new HttpClient())
                {
                    http.Timeout = TimeSpan.FromSeconds(12);
                    http.DefaultRequestHeaders.UserAgent.ParseAdd("MultisheetBuilder/" + clientVersion);
                    var content = new StringContent(payload, Encoding.UTF8, "application/json");
                    // Blocks the calling thread on the async calls for up to the 12-second
                    // timeout.
                    var response = http.PostAsync(ApiBase + endpoint, content).GetAwaiter().GetResult();
                    json = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    // Only 5xx and empty bodies count as offline; a 4xx reply with a JSON body is
                    // parsed below as a normal answer.
                    if ((int)response.StatusCode >= 500 || string.IsNullOrWhiteSpace(json))
                    {
                        return new LicenseResult { IsAllowed = false, Offline = true, Code = "offline" };
                    }
                }
            }
            catch
            {
                //DNS / SSL / timeout behind no internet.
                return new LicenseResult { IsAllowed = false, Offline = true, Code = "offline" };
            }

            // The reply is read with regular expressions rather than a JSON parser, so the first
            // "ok" match anywhere in the body decides.
            var okMatch = Regex.Match(json, "\"ok\"\\s*:\\s*(true|false)");
            if (!okMatch.Success)
            {
                return new LicenseResult { IsAllowed = false, Offline = true, Code = "offline" };
            }

            return new LicenseResult
            {
                IsAllowed = okMatch.Groups[1].Value == "true",
                Code = ReadString(json, "code") ?? "invalid",
                Message = ReadString(json, "message") ?? "",
                ExpiresAt = ReadString(json, "expires_at") ?? "",
                DaysLeft = ReadInt(json, "days_left"),
            };
        }

        private static void Save(string serial, string expiresAt)
        {
            try
            {
                // Round-trip "o" format in UTC, which Load parses back with RoundtripKind.
                var lastOk = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture);
                expiresAt = expiresAt ?? "";
                // The signature covers exactly the strings written, which lets Load recompute it.
                File.WriteAllLines(StatePath(), new[]
                {
                    "serial=" + serial,
                    "last_ok=" + lastOk,
                    "expires=" + expiresAt,
                    "sig=" + Sign(serial, lastOk, expiresAt),
                });
            }
            catch
            {
                //Best effort.
            }
        }

        /// <summary>
        /// Creates the folder on every call, including from Load and Forget.
        /// </summary>
        private static string StatePath()
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TalreBex", "MultisheetBuilder");
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            return Path.Combine(folder, "license.txt");
        }

        private static string Sign(string serial, string lastOk, string expires)
        {
            // The first 32 hex characters of the hash; mixing in DeviceId makes a file copied from
            // another machine fail the check in Load.
            return Sha256(DeviceId() + "|" + serial + "|" + lastOk + "|" + expires + "|talrebex-garroren").Substring(0, 32);
        }

        private static string _deviceId;

        /// <summary>
        /// Stable per-machine id derived from the registry MachineGuid, falling back to the machine name.
        /// </summary>
        public static string DeviceId()
        {
            if (_deviceId != null)
            {
                return _deviceId;
            }

            string guid = null;
            try
            {
                // The 64-bit view makes a 32-bit process read the same MachineGuid as a 64-bit
                // one.
                using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (var crypto = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
                {
                    if (crypto != null)
                    {
                        guid = Convert.ToString(crypto.GetValue("MachineGuid"));
                    }
                }
            }
            catch
            {
                //Falls back to machine name.
            }

            if (string.IsNullOrWhiteSpace(guid))
            {
                guid = Environment.MachineName;
            }

            // Trimming and lowercasing first means case differences in the source value give the
            // same id, a 64-character hex hash, cached for the process.
            _deviceId = Sha256("garroren-device|" + guid.Trim().ToLowerInvariant());
            return _deviceId;
        }

        /// <summary>
        /// Sent as site_url: the machine name plus " (AutoCAD)", or "Windows PC" when the name is
        /// blank.
        /// </summary>
        private static string DeviceLabel()
        {
            var name = Environment.MachineName;
            return (string.IsNullOrWhiteSpace(name) ? "Windows PC" : name) + " (AutoCAD)";
        }

        /// <summary>
        /// Returns the hash as 64 lowercase hex characters of the UTF-8 bytes.
        /// </summary>
        private static string Sha256(string input)
        {
            using (var sha = SHA256.Create())
            {
                var bytes = sha.ComputeHash(Encoding.UTF8.GetBytes(input));
                var sb = new StringBuilder(bytes.Length * 2);
                foreach (var b in bytes)
                {
                    sb.Append(b.ToString("x2", CultureInfo.InvariantCulture));
                }
                return sb.ToString();
            }
        }
        /// <summary>
        /// The date parses as midnight UTC at its start, so adding one day keeps a key valid
        /// through the whole expiry day; empty or unparseable text counts as not past.
        /// </summary>
        private static bool IsPast(string ymd)
        {
            if (string.IsNullOrWhiteSpace(ymd))
            {
                return false;
            }
            DateTime d;
            if (!DateTime.TryParseExact(ymd, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out d))
            {
                return false;
            }
            return d.AddDays(1) < DateTime.UtcNow;
        }

        private static int DaysUntil(string ymd)
        {
            if (string.IsNullOrWhiteSpace(ymd))
            {
                return 0;
            }
            DateTime d;
            if (!DateTime.TryParseExact(ymd, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out d))
            {
                return 0;
            }
            // Measured to midnight at the start of the expiry day and rounded up, so 2.1 days
            // ahead gives 3, and any past date gives 0.
            return Math.Max(0, (int)Math.Ceiling((d - DateTime.UtcNow).TotalDays));
        }

        private static string Json(string value)
        {
            var sb = new StringBuilder("\"");
            var text = value ?? "";
            foreach (var c in text)
            {
                if (c == '"' || c == '\\')
                {
                    sb.Append('\\').Append(c);
                }
                else if (c < 0x20)
                {
                    sb.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.Append('"').ToString();
        }

        private static string ReadString(string json, string name)
        {
            var match = Regex.Match(json, "\"" + name + "\"\\s*:\\s*\"((?:[^\"\\\\]|\\\\.)*)\"");
            if (!match.Success)
            {
                return null;
            }
            try
            {
                return Regex.Unescape(match.Groups[1].Value);
            }
            catch
            {
                return match.Groups[1].Value;
            }
        }

        private static int ReadInt(string json, string name)
        {
            // Only unsigned digit runs match, so a negative, quoted or overflowing number yields
            // 0.
            var match = Regex.Match(json, "\"" + name + "\"\\s*:\\s*(\\d+)");
            int value;
            return match.Success && int.TryParse(match.Groups[1].Value, out value) ? value : 0;
        }

        private static LicenseResult Deny(string code, string message)
        {
            // Offline stays false, so callers treat this as a definite refusal rather than a
            // network failure.
            return new LicenseResult { IsAllowed = false, Code = code, Message = message };
        }
    }
}
