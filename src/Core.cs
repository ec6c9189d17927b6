/*
 * Builds RAR archives by running the rar program named in the settings, and gates use with a
 * registration check and a 30-day trial, all stored through Utils. A machine code comes from the
 * machine name. An activation code counts only if it verifies as an RSA SHA-1 signature of that
 * machine code, and Reg then saves it as ActivCode. The trial start is stored on the first
 * GetEndTime call, and each passing DateTimeIsMatch moves LastTime forward so that a clock set
 * back can be caught.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using FileBatchRar.Common;

namespace FileBatchRar
{
    /// <summary>
    /// Packing through the RAR command line, and the registration and 30-day trial kept in the settings.
    /// </summary>
    public class Core
    {
        // An activation code is the signature of the machine code under this key's private half.
        private const string PublicKey = "<RSAKeyValue><Modulus>3V7O9PRIhEqQHBuL5Y1c3oV5q4vQ5056BpcpuUhF+P4x4Wsm8v/T05eaRs2NE1DMkmA3Jc6QJO/RHe/bv3hkaziY5zMo1o4baXeWfqBRvwVKr20Z9KsYdV2THWdfefHIHYCa9f1iu6K/Ha/gzT2vITf8K1jbXUxpCkA6MJQ06PE=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        public void Rar(string password, string rarFile, string sourceFile, bool isEncFilename, bool ismark)
        {
            // -ep1 keeps folders out of the stored paths and -o+ overwrites. The password follows
            // -hp, which also hides file names, or -p with no space between, so "x1" with hidden
            // names gives "-hpx1". With ismark set, the mark file is added as a second source.
            string args = string.Format("a -ep1 -o+ -{0}{1} \"{2}\" \"{3}\"", isEncFilename ? "hp" : "p", password, rarFile, sourceFile)
                + (ismark ? " \"" + Utils.GetConfigValue("MarkFile") + "\"" : "");
            using (Process process = Process.Start(new ProcessStartInfo(Utils.GetConfigValue("RarPath").ToString(), args) { UseShellExecute = false }))
            {
                process.WaitForExit();
                // A nonzero rar exit code becomes an exception naming the source, which Program
                // catches for each file.
                if (process.ExitCode != 0)
                {
                    throw new Exception("packing " + sourceFile + " failed");
                }
            }
        }

        public string GetRegCode()
        {
            // Only the first 8 of the 16 MD5 bytes are kept, with the dashes removed, which gives
            // 16 uppercase hex characters that are the same on every call on one machine.
            byte[] hash = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName));
            return BitConverter.ToString(hash, 0, 8).Replace("-", "");
        }

        public bool Reg(string activCode)
        {
            if (!IsValid(activCode))
            {
                return false;
            }
            Utils.SaveConfigValue("ActivCode", activCode);
            return true;
        }

        public bool IsReg()
        {
            return IsValid(Utils.GetConfigValue("ActivCode").ToString());
        }

        // False when the clock was turned back before the last time seen.
        public bool DateTimeIsMatch()
        {
            string last = Utils.GetConfigValue("LastTime").ToString();
            // An empty LastTime, as on a first run, passes. Stored values are round-trip "o"
            // strings.
            if (last != "" && DateTime.Now < DateTime.Parse(last, CultureInfo.InvariantCulture))
            {
                return false;
            }
            // Each passing check moves LastTime to now.
            Utils.SaveConfigValue("LastTime", DateTime.Now.ToString("o"));
            return true;
        }

        public DateTime GetEndTime()
        {
            string start = Utils.GetConfigValue("StartTime").ToString();
            // The first call fixes the trial start, so the 30 days count from then.
            if (start == "")
            {
                start = DateTime.Now.ToString("o");
                Utils.SaveConfigValue("StartTime", start);
            }
            return DateTime.Parse(start, CultureInfo.InvariantCulture).AddDays(30);
        }

        public bool IsTimeOut()
        {
            // Through GetEndTime, this call can also start the trial.
            return DateTime.Now > GetEndTime();
        }

        private bool IsValid(string activCode)
        {
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            rsa.FromXmlString(PublicKey);
            try
            {
                // Bad base64 throws inside the try, and a wrong signature fails, so both give
                // false.
                return rsa.VerifyData(Encoding.UTF8.GetBytes(GetRegCode()), new SHA1CryptoServiceProvider(), Convert.FromBase64String(activCode));
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
