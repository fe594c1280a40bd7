/*
 * Checks VlessProfile.TryParse with xUnit: a full link fills every field, missing values fall back
 * to defaults, query keys follow case and repeat rules, and each kind of bad link is refused with
 * a null profile and a fixed message prefix.
 */
using Xunit;

namespace BrimeTo {
    public class VlessProfileTests {
        private static VlessProfile Parse(string raw) {
            VlessProfile p;
            string error;
            // Passing error as the assertion message shows why a link was refused when a test
            // fails.
            Assert.True(VlessProfile.TryParse(raw, out p, out error), error);
            Assert.Null(error);
            return p;
        }

        [Fact]
        public void FullLinkGivesEveryField() {
            VlessProfile p = Parse("vless://11111111-2222-3333-4444-555555555555@vpn.example.com:8443"
                + "?type=tcp&security=reality&pbk=ab%2Fcd&sid=0123abcd&sni=www.example.org&fp=firefox"
                + "&flow=xtls-rprx-vision-udp443#%D0%94%D0%BE%D0%BC");
            Assert.Equal("vpn.example.com", p.Server);
            Assert.Equal(8443, p.Port);
            Assert.Equal("11111111-2222-3333-4444-555555555555", p.Uuid);
            Assert.Equal("xtls-rprx-vision-udp443", p.Flow);
            // The %2F in pbk comes back as a slash, so query values are percent-decoded.
            Assert.Equal("ab/cd", p.PublicKey);
            Assert.Equal("0123abcd", p.ShortId);
            Assert.Equal("www.example.org", p.ServerName);
            Assert.Equal("firefox", p.Fingerprint);
            // The fragment is percent-decoded as UTF-8 into the display name.
            Assert.Equal("Дом", p.DisplayName);
        }

        [Fact]
        public void MissingValuesTakeDefaults() {
            // No port, flow, sni, fp, fragment or security.
            VlessProfile p = Parse("vless://u@h?pbk=k&sid=s");
            // Without a port the result is 443, and a missing fragment gives an empty name rather
            // than null.
            Assert.Equal(443, p.Port);
            Assert.Equal("xtls-rprx-vision", p.Flow);
            Assert.Equal("www.microsoft.com", p.ServerName);
            Assert.Equal("chrome", p.Fingerprint);
            Assert.Equal("", p.DisplayName);
        }

        [Fact]
        public void QueryKeysFollowTheirRules() {
            // PBK and Sid are still read, and Sid=2 after sid=1 wins, so keys match ignoring case
            // and the last repeat counts. REALITY also passes the security check despite its case.
            VlessProfile p = Parse("vless://u@h?security=REALITY&PBK=a+b&sid=1&Sid=2&fp&sni=");
            // The plus stays literal rather than becoming a space.
            Assert.Equal("a+b", p.PublicKey);
            Assert.Equal("2", p.ShortId);
            // fp with no '=' and an empty sni both count as absent and take defaults.
            Assert.Equal("chrome", p.Fingerprint);
            Assert.Equal("www.microsoft.com", p.ServerName);
        }

        [Theory]
        [InlineData(null, "Вставьте VLESS-ссылку")]
        [InlineData("   ", "Вставьте VLESS-ссылку")]
        [InlineData("https://u@h?pbk=k&sid=s", "Ссылка должна начинаться с vless://")]
        [InlineData("vless://h?pbk=k&sid=s", "В ссылке нет UUID")]
        [InlineData("vless://u@h?security=tls&pbk=k&sid=s", "Поддерживается только VLESS + Reality")]
        [InlineData("vless://u@h?sid=s&pbk", "В ссылке нет public key")]
        [InlineData("vless://u@h?pbk=k", "В ссылке нет short_id")]
        [InlineData("vless://u@h:99999?pbk=k&sid=s", "Не удалось разобрать ссылку: ")]
        public void BadLinkIsRefusedWithItsMessage(string raw, string message) {
            VlessProfile p;
            string error;
            // Port 99999 fails with a prefix followed by more detail, hence StartsWith.
            Assert.False(VlessProfile.TryParse(raw, out p, out error));
            Assert.Null(p);
            Assert.StartsWith(message, error);
        }
    }
}
