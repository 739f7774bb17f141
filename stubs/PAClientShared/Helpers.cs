// Stand-in for PAClientShared (the Circle engine, not served here): its logging, ids, hashing, AES and file helpers.
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;

namespace PAClientShared
{
    public interface IPALog
    {
        void Debug(string message);
        void Info(string message);
        void Error(string message);
    }

    public static class Logging
    {
        public static IPALog GetClassLogger(string className)
        {
            return new TraceLog(className);
        }

        private class TraceLog : IPALog
        {
            private readonly string m_className;

            public TraceLog(string className)
            {
                m_className = className;
            }

            public void Debug(string message) => Write("DEBUG", message);

            public void Info(string message) => Write("INFO", message);

            public void Error(string message) => Write("ERROR", message);

            private void Write(string level, string message)
            {
                Trace.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {level} {m_className}: {message}");
            }
        }
    }

    public class MethodLoggerX : IDisposable
    {
        private static readonly IPALog log = Logging.GetClassLogger("MethodLoggerX");
        private readonly string m_name;
        private readonly Stopwatch m_watch = Stopwatch.StartNew();

        private MethodLoggerX(string name)
        {
            m_name = name;
        }

        public static MethodLoggerX Log(string methodName)
        {
            return new MethodLoggerX(methodName);
        }

        public static MethodLoggerX Log(int logId, string methodName)
        {
            return new MethodLoggerX(logId + " " + methodName);
        }

        public void Dispose()
        {
            log.Debug($"{m_name} took {m_watch.ElapsedMilliseconds} ms");
        }
    }

    public class ElapsedTimer
    {
        private readonly Stopwatch m_watch = Stopwatch.StartNew();

        public ElapsedTimer(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public long ElapsedMilliseconds => m_watch.ElapsedMilliseconds;
    }

    public static class EH
    {
        public static string MethodName([CallerMemberName] string name = "")
        {
            return name;
        }
    }

    public static class StringExtensions
    {
        public static bool IsNullEmpty(this string text)
        {
            return string.IsNullOrEmpty(text);
        }

        public static bool EqualsInsensitiveTrim(this string text, string other)
        {
            return string.Equals(text?.Trim(), other?.Trim(), StringComparison.OrdinalIgnoreCase);
        }
    }

    public static class IdGenerator
    {
        private const string InviteChars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";

        public static string GetInviteId(int length)
        {
            var id = new StringBuilder();
            for (int i = 0; i < length; i++)
            {
                id.Append(InviteChars[RandomNumberGenerator.GetInt32(InviteChars.Length)]);
            }
            return id.ToString();
        }

        internal static string NewID()
        {
            return Guid.NewGuid().ToString("N");
        }
    }

    public static class EncryptionCore
    {
        public static string GenSHA256(string text)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
        }

        internal static string NewRsaKeyXml(out string publicKeyXml)
        {
            using (var rsa = new RSACryptoServiceProvider(2048))
            {
                publicKeyXml = rsa.ToXmlString(false);
                return rsa.ToXmlString(true);
            }
        }

        //NOTE: AES-256-CBC, the random IV written before the ciphertext
        internal static void AesFile(byte[] key, string inPath, string outPath, bool encrypt)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = key;
                var data = File.ReadAllBytes(inPath);
                if (encrypt)
                {
                    var iv = RandomNumberGenerator.GetBytes(16);
                    var cipher = aes.EncryptCbc(data, iv);
                    var output = new byte[iv.Length + cipher.Length];
                    iv.CopyTo(output, 0);
                    cipher.CopyTo(output, iv.Length);
                    File.WriteAllBytes(outPath, output);
                }
                else
                {
                    File.WriteAllBytes(outPath, aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16)));
                }
            }
        }
    }

    public static class Paths
    {
        public static bool SafeDelete(string path)
        {
            try
            {
                File.Delete(path);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
