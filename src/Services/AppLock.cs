/*
 * Keeps the app PIN that UnlockWindow falls back to when the Windows PIN is not verified. Only a
 * salted PBKDF2 hash of the PIN is stored, never the PIN itself, in a small JSON file beside
 * UiState's (ApplicationData, then RdpManager). AppLockFile is the JSON shape. Saving again
 * replaces the old PIN; a missing or unreadable file counts as no PIN.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;

namespace RdpManager.Services
{
    [DataContract]
    public class AppLockFile
    {
        [DataMember]
        public string Salt { get; set; }

        [DataMember]
        public string Hash { get; set; }
    }

    public static class AppLock
    {
        private const int Iterations = 100000;

        private const int SaltBytes = 16;

        private const int HashBytes = 32;

        /// <summary>4 to 15 characters, each an ASCII digit; char.IsDigit would also let other scripts' digits in.</summary>
        public static bool IsValidPin(string pin)
        {
            if (pin == null || pin.Length < 4 || pin.Length > 15)
            {
                return false;
            }
            foreach (char c in pin)
            {
                if (c < '0' || c > '9')
                {
                    return false;
                }
            }
            return true;
        }

        public static bool HasPin()
        {
            return Read() != null;
        }

        public static void SavePin(string pin)
        {
            byte[] salt = new byte[SaltBytes];
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                random.GetBytes(salt);
            }
            AppLockFile file = new AppLockFile();
            file.Salt = Convert.ToBase64String(salt);
            file.Hash = Convert.ToBase64String(Derive(pin, salt));
            string path = FilePath();
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (FileStream stream = File.Create(path))
            {
                new DataContractJsonSerializer(typeof(AppLockFile)).WriteObject(stream, file);
            }
        }

        public static bool VerifyPin(string pin)
        {
            AppLockFile file = Read();
            if (file == null || pin == null)
            {
                return false;
            }
            byte[] expected = Convert.FromBase64String(file.Hash);
            byte[] actual = Derive(pin, Convert.FromBase64String(file.Salt));
            // Every byte is compared, so the time taken does not tell how much of the hash matched.
            int diff = expected.Length ^ actual.Length;
            for (int i = 0; i < expected.Length && i < actual.Length; i++)
            {
                diff |= expected[i] ^ actual[i];
            }
            return diff == 0;
        }

        /// <summary>Read each time, so a changed ApplicationData folder is followed.</summary>
        private static string FilePath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "RdpManager", "lock.json");
        }

        private static byte[] Derive(string pin, byte[] salt)
        {
            using (Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(pin, salt, Iterations, HashAlgorithmName.SHA256))
            {
                return pbkdf2.GetBytes(HashBytes);
            }
        }

        /// <summary>
        /// Returns null when no PIN is saved or the file cannot be read back, including a salt or
        /// hash that is not valid Base64.
        /// </summary>
        private static AppLockFile Read()
        {
            try
            {
                string path = FilePath();
                if (!File.Exists(path))
                {
                    return null;
                }
                using (FileStream stream = File.OpenRead(path))
                {
                    AppLockFile file = new DataContractJsonSerializer(typeof(AppLockFile)).ReadObject(stream) as AppLockFile;
                    if (file == null || string.IsNullOrEmpty(file.Salt) || string.IsNullOrEmpty(file.Hash))
                    {
                        return null;
                    }
                    Convert.FromBase64String(file.Salt);
                    Convert.FromBase64String(file.Hash);
                    return file;
                }
            }
            catch
            {
                return null;
            }
        }
    }
}
