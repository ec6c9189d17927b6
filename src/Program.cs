/*
 * Entry point. "reg" shows the machine code and status and can accept a code. Any other run strips
 * the flags, checks the license or trial, and packs each listed file into its own archive in the
 * output folder, each with a new random password. Files that pack are written to list.csv in that
 * folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FileBatchRar.Common;
using FileBatchRar.Model;

namespace FileBatchRar
{
    static class Program
    {
        public static Core Core = new Core();

        static int Main(string[] args)
        {
            if (args.Length > 0 && args[0] == "reg")
            {
                if (args.Length > 1)
                {
                    Console.WriteLine(CoreInterface.Reg(args[1]) ? "Code accepted." : "Code not accepted.");
                }
                Console.WriteLine("Machine code: " + CoreInterface.GetRegCode());
                Console.WriteLine(CoreInterface.IsReg() ? "Registered." : "Trial ends " + CoreInterface.GetEndTime());
                return 0;
            }
            List<string> rest = new List<string>(args);
            // Remove reports whether the flag was present, so the flags may stand anywhere among
            // the arguments.
            bool isEncFilename = rest.Remove("-hp");
            bool ismark = rest.Remove("-mark");
            if (rest.Count < 2)
            {
                Console.WriteLine("Usage: FileBatchRar [-hp] [-mark] <output folder> <file>...");
                return 1;
            }
            // Registered users skip the trial. Otherwise the clock check runs first and updates
            // LastTime, and the timeout is checked only if it passes.
            if (!CoreInterface.IsReg() && !(CoreInterface.DateTimeIsMatch() && !CoreInterface.IsTimeOut()))
            {
                Console.WriteLine("Trial ended " + CoreInterface.GetEndTime() + "; machine code " + CoreInterface.GetRegCode() + ", register: FileBatchRar reg <code>");
                return 1;
            }

            Directory.CreateDirectory(rest[0]);
            // PasswordLength must be an integer setting, or int.Parse throws.
            int passwordLength = int.Parse(Utils.GetConfigValue("PasswordLength").ToString());
            List<RarFileInfo> list = new List<RarFileInfo>();
            foreach (string file in rest.GetRange(1, rest.Count - 1))
            {
                string password = Utils.GetRandPassword(passwordLength);
                // The archive is named after the file without its extension, so dir/a.txt gives
                // <output>/a.rar.
                string rarFile = Path.Combine(rest[0], Path.GetFileNameWithoutExtension(file) + ".rar");
                try
                {
                    CoreInterface.Rar(password, rarFile, file, isEncFilename, ismark);
                    Console.WriteLine(file + " -> " + rarFile);
                    // Only files that packed are listed. Failures are printed and skipped.
                    list.Add(new RarFileInfo { FileName = Path.GetFileName(file), RarName = Path.GetFileName(rarFile), Password = password });
                }
                catch (Exception ex)
                {
                    Console.WriteLine(file + ": " + ex.Message);
                }
            }
            // The list is written even when empty.
            Utils.ExpFiles(Path.Combine(rest[0], "list.csv"), list);
            return 0;
        }
    }
}
