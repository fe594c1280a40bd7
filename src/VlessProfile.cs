using System;
using System.Collections.Generic;

namespace BrimeTo {
    /// <summary>Parsed VLESS + Reality profile from the website.</summary>
    internal sealed class VlessProfile {
        public string Server;
        public int    Port;
        public string Uuid;
        public string Flow;
        public string PublicKey;   // pbk
        public string ShortId;     // sid
        public string ServerName;  // sni
        public string Fingerprint; // fp
        public string DisplayName;

        /// <summary>
        /// On every rejection the profile stays null and false is returned; an exception from
        /// building the Uri or unescaping is caught and its message is appended to the error text.
        /// </summary>
        public static bool TryParse(string raw, out VlessProfile profile, out string error) {
            profile = null;
            error   = null;
            string link = (raw ?? "").Trim();
            if (link.Length == 0) {
                error = "Вставьте VLESS-ссылку с сайта (страница вашего пользователя).";
                return false;
            }
            if (!link.StartsWith("vless://", StringComparison.OrdinalIgnoreCase)) {
                error = "Ссылка должна начинаться с vless://";
                return false;
            }
            try {
                Uri uri  = new Uri(link);
                string userinfo = uri.UserInfo;
                if (String.IsNullOrEmpty(userinfo)) {
                    error = "В ссылке нет UUID пользователя.";
                    return false;
                }
                string host = uri.Host;
                if (String.IsNullOrEmpty(host)) {
                    error = "В ссылке не указан сервер.";
                    return false;
                }
                int port = uri.Port > 0 ? uri.Port : 443;
                Dictionary<string, string> q = ParseQuery(uri.Query);

                // A link with no security parameter is accepted; only a non-empty value other than
                // reality is refused.
                string security = Get(q, "security");
                if (!String.IsNullOrEmpty(security)
                    && !security.Equals("reality", StringComparison.OrdinalIgnoreCase)) {
                    error = "Поддерживается только VLESS + Reality (security=reality).";
                    return false;
                }
                string pbk = Get(q, "pbk");
                if (String.IsNullOrEmpty(pbk)) {
                    error = "В ссылке нет public key (pbk).";
                    return false;
                }
                string sid = Get(q, "sid");
                if (String.IsNullOrEmpty(sid)) {
                    error = "В ссылке нет short_id (sid).";
                    return false;
                }
                string sni = Get(q, "sni");
                if (String.IsNullOrEmpty(sni)) sni = "www.microsoft.com";

                profile = new VlessProfile();
                profile.Server    = host;
                profile.Port      = port;
                // The user-info part is stored as Uri returns it, without unescaping and without
                // splitting at a colon.
                profile.Uuid      = userinfo;
                profile.Flow      = Get(q, "flow");
                if (String.IsNullOrEmpty(profile.Flow)) profile.Flow = "xtls-rprx-vision";
                profile.PublicKey = pbk;
                profile.ShortId   = sid;
                profile.ServerName= sni;
                profile.Fingerprint = Get(q, "fp");
                if (String.IsNullOrEmpty(profile.Fingerprint)) profile.Fingerprint = "chrome";
                // Fragment includes the leading '#', which is stripped before percent-decoding, so
                // "#My%20Node" becomes "My Node"; with no fragment the name is an empty string.
                profile.DisplayName = uri.Fragment;
                if (!String.IsNullOrEmpty(profile.DisplayName) && profile.DisplayName.StartsWith("#"))
                    profile.DisplayName = profile.DisplayName.Substring(1);
                profile.DisplayName = Uri.UnescapeDataString(profile.DisplayName ?? "");
                return true;
            } catch (Exception ex) {
                error = "Не удалось разобрать ссылку: " + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Maps an absent key to null, so callers treat absent and empty values alike through
        /// IsNullOrEmpty.
        /// </summary>
        private static string Get(Dictionary<string, string> q, string key) {
            string v;
            if (!q.TryGetValue(key, out v)) return null;
            return v;
        }

        private static Dictionary<string, string> ParseQuery(string query) {
            // Keys match regardless of case, so "PBK=..." satisfies the pbk lookup; a repeated key
            // keeps its last value.
            var dict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            if (String.IsNullOrEmpty(query)) return dict;
            string q = query;
            if (q.StartsWith("?")) q = q.Substring(1);
            foreach (string pair in q.Split('&')) {
                if (pair.Length == 0) continue;
                int eq = pair.IndexOf('=');
                // A bare key such as "flow" is stored with an empty value, which TryParse then
                // treats as missing.
                if (eq < 0) {
                    dict[Uri.UnescapeDataString(pair)] = "";
                    continue;
                }
                // Only the first '=' splits the pair, so "a=b=c" gives key "a" the value "b=c";
                // UnescapeDataString leaves '+' as a plus, not a space.
                string key = Uri.UnescapeDataString(pair.Substring(0, eq));
                string val = Uri.UnescapeDataString(pair.Substring(eq + 1));
                dict[key] = val;
            }
            return dict;
        }
    }
}
