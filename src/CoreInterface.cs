/*
 * Exposes the shared Program.Core instance through static methods. One method creates an archive
 * from a source file, given a password and two flags. The others get a registration code, register
 * with an activation code, and check registration, time matching, end time and timeout. Each call
 * forwards its arguments and result unchanged.
 */
using System;
using FileBatchRar.Common;

namespace FileBatchRar
{
    public class CoreInterface
    {
        public static void Rar(string password, string rarFile, string sourceFile, bool isEncFilename, bool ismark)
        {
            Program.Core.Rar(password,rarFile,sourceFile,isEncFilename,ismark);
        }

        public static string GetRegCode()
        {
            return Program.Core.GetRegCode();
        }
    
        public static bool IsReg()
        {
            return Program.Core.IsReg();
        }

        public static bool Reg(string activCode)
        {
            return Program.Core.Reg(activCode); 
        }
       
        public static bool DateTimeIsMatch()
        {
            return Program.Core.DateTimeIsMatch();
        }

        public static DateTime GetEndTime()
        {
            return Program.Core.GetEndTime();
        }

        public static bool IsTimeOut()
        {
            return Program.Core.IsTimeOut();
        }
    }
}
