/*
 * Checks AppLock's PIN rules and its save, verify and read-back paths against a throwaway
 * ApplicationData folder. Parallel runs are turned off because the constructor changes
 * process-wide environment variables, which tests running at once would overwrite for each other.
 * Tests use SavePin and VerifyPin, then read lock.json directly to see what was stored.
 */
using System;
using System.IO;
using RdpManager.Services;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RdpManager.Tests
{
    /// <summary>
    /// Each test gets an empty ApplicationData folder of its own: under Mono it follows
    /// XDG_CONFIG_HOME, so the real user profile is never touched.
    /// </summary>
    public class AppLockTests : IDisposable
    {
        private readonly string _home = Path.Combine(Path.GetTempPath(), "rdpm-" + Guid.NewGuid().ToString("N"));

        public AppLockTests()
        {
            // All three variables point at the temp folder, since which one ApplicationData
            // follows depends on the platform.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _home);
            Environment.SetEnvironmentVariable("HOME", _home);
            Environment.SetEnvironmentVariable("APPDATA", _home);
            string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // If ApplicationData did not move, the test stops here before any PIN is written to
            // the real profile.
            if (!appData.StartsWith(_home, StringComparison.Ordinal))
            {
                throw new InvalidOperationException("ApplicationData did not move to the test folder: " + appData);
            }
        }

        public void Dispose()
        {
            // The folder exists only once a test has saved a PIN.
            if (Directory.Exists(_home)) Directory.Delete(_home, true);
        }

        private string LockFile()
        {
            return Path.Combine(_home, "RdpManager", "lock.json");
        }

        [Fact]
        public void IsValidPin_AcceptsFourToFifteenAsciiDigitsOnly()
        {
            Assert.True(AppLock.IsValidPin("0000"));
            // Fifteen digits is the longest accepted, and sixteen, below, is the first refused.
            Assert.True(AppLock.IsValidPin("123456789012345"));
            Assert.False(AppLock.IsValidPin(null));
            Assert.False(AppLock.IsValidPin(""));
            Assert.False(AppLock.IsValidPin("123"));
            Assert.False(AppLock.IsValidPin("1234567890123456"));
            Assert.False(AppLock.IsValidPin("12a4"));
            Assert.False(AppLock.IsValidPin("12 4"));
            // These are digits, but not ASCII ones, so they are refused.
            Assert.False(AppLock.IsValidPin("١٢٣٤"));
        }

        [Fact]
        public void SavedPin_IsVerifiedAndStoredOnlyAsHash()
        {
            Assert.False(AppLock.HasPin());
            Assert.False(AppLock.VerifyPin("4821"));

            AppLock.SavePin("4821");

            Assert.True(AppLock.HasPin());
            Assert.True(AppLock.VerifyPin("4821"));
            Assert.False(AppLock.VerifyPin("4822"));
            // A longer PIN starting with the same digits derives a different hash.
            Assert.False(AppLock.VerifyPin("48210"));
            Assert.DoesNotContain("4821", File.ReadAllText(LockFile()));
        }

        [Fact]
        public void SavingAgain_ReplacesThePinWithANewSalt()
        {
            AppLock.SavePin("4821");
            string first = File.ReadAllText(LockFile());
            AppLock.SavePin("4821");
            // Each save draws a new random salt, so the file changes while the same PIN still
            // verifies.
            Assert.NotEqual(first, File.ReadAllText(LockFile()));
            Assert.True(AppLock.VerifyPin("4821"));

            AppLock.SavePin("905512");
            Assert.False(AppLock.VerifyPin("4821"));
            Assert.True(AppLock.VerifyPin("905512"));
        }

        [Fact]
        public void UnreadableFile_CountsAsNoPin()
        {
            AppLock.SavePin("4821");
            // Valid JSON whose Hash is not Base64 makes Read throw inside its try, so the file
            // counts as absent.
            File.WriteAllText(LockFile(), "{\"Hash\":\"not base64!\",\"Salt\":\"AAAA\"}");
            Assert.False(AppLock.HasPin());
            Assert.False(AppLock.VerifyPin("4821"));

            File.WriteAllText(LockFile(), "{ broken");
            Assert.False(AppLock.HasPin());
            Assert.False(AppLock.VerifyPin("4821"));
        }
    }
}
