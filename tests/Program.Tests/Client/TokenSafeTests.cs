using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using MelnoTec.DATEVconnect;
using Program.Tests.DATEV;
using TorroNix.DatevExport;
using Xunit;

namespace Program.Tests.Client
{
    /// <summary>
    /// The client's DATEV token safe as 015 uses it: a sign-in against the DATEV stand-in stores
    /// the tokens, encrypted for this user, in datev_token.xml; the next start reads them from
    /// there and is still connected.
    /// </summary>
    [Collection("DATEV")]
    public class TokenSafeTests
    {
        public TokenSafeTests(StandInFixture standIn)
        {
            Assert.NotNull(standIn.Server);
        }

        [Fact]
        public async Task TokensOfASignInAreKeptEncryptedForTheNextStart()
        {
            // The user's own file (in the client's configuration folder) is put back afterwards.
            string file = (string)typeof(TokenSafe).GetProperty("FileName", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            byte[] before = File.Exists(file) ? File.ReadAllBytes(file) : null;
            try
            {
                var texts = new GermanTexts();
                var safe = new TokenSafe();
                await new RequestHandler(true, new RecordingMessageHandler(), new FollowRedirectBrowser(), safe, false, texts).LoginRequest();
                string token = safe.GetAccessToken();
                Assert.False(string.IsNullOrEmpty(token));
                Assert.DoesNotContain(token, File.ReadAllText(file));

                var nextStart = new TokenSafe();
                Assert.Equal(token, nextStart.GetAccessToken());
                Assert.True(new RequestHandler(true, new RecordingMessageHandler(), new FollowRedirectBrowser(), nextStart, false, texts).GetConnectionStatus(nextStart).IsConnected);
            }
            finally
            {
                if (before != null)
                    File.WriteAllBytes(file, before);
                else
                    File.Delete(file);
            }
        }
    }
}
