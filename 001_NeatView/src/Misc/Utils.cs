/*
 * Small helpers for reflection, MD5 hashing and reading zero-terminated native memory.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace NeatView.Misc
{
    public static class Utils
    {
        public static T Instantiate<T>(Type type, params object[] par) where T : class
        {
            // Non-public constructors are included; the result is null if the created object is
            // not a T.
            var flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            CultureInfo culture = null;
            return Activator.CreateInstance(type, flags, null, par, culture) as T;
        }

        public static string CalculateMd5Hash(string input)
        {
            using var md5 = MD5.Create();
            var inputBytes = Encoding.UTF8.GetBytes(input);
            var hash = md5.ComputeHash(inputBytes);

            var sb = new StringBuilder();
            for (var i = 0; i < hash.Length; i++)
            {
                // Each byte becomes two lowercase hex digits, so MD5's 16-byte hash of the UTF-8
                // input gives 32 characters.
                sb.Append(hash[i].ToString("x2"));
            }

            return sb.ToString();
        }

        public static int GetByteArrayLength(IntPtr ptr)
        {
            int length = 0;
            // Counts 16-bit units up to the first zero unit and returns their size in bytes,
            // terminator excluded; "AB" in UTF-16 gives 4.
            while (Marshal.ReadInt16(ptr, length * 2) != 0)
            {
                length++;
            }

            return length * 2;
        }
    }
}
