/*
 * xUnit tests for packing, registration, the trial clock and the Utils helpers. They read and
 * write the same stored settings, which is why the assembly turns off parallel runs. The packing
 * test points RarPath at a stub rar and checks the archive with 7zz. The trial test saves and
 * restores the settings it changes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using FileBatchRar.Common;
using FileBatchRar.Model;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FileBatchRar.Tests
{
    public class CoreTests
    {
        /// <summary>
        /// Standard output is read to the end before waiting, so a full pipe cannot stall 7zz. The
        /// exit code is returned.
        /// </summary>
        private static int SevenZip(string args)
        {
            using (Process process = Process.Start(new ProcessStartInfo("7zz", args) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        [Fact]
        public void RarPacksSourceAndMarkUnderThePasswordWithNamesHidden()
        {
            // With the trailing slash, paths can be joined by plain string concatenation.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()) + "/";
            Directory.CreateDirectory(folder);
            // The stub is found relative to the test binary folder.
            Utils.SaveConfigValue("RarPath", Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/rar")));
            Utils.SaveConfigValue("MarkFile", folder + "mark.txt");
            File.WriteAllText(folder + "mark.txt", "mark");
            File.WriteAllText(folder + "data.txt", "data");
            // Shell-special characters check that the password reaches rar unchanged as one
            // argument.
            string password = "a*?[$&|<>b";

            CoreInterface.Rar(password, folder + "data.rar", folder + "data.txt", true, true);

            // The right password must extract both files at the top level, since -ep1 stored no
            // folders.
            Assert.Equal(0, SevenZip("x -p\"" + password + "\" -o" + folder + "out " + folder + "data.rar"));
            Assert.Equal("data", File.ReadAllText(folder + "out/data.txt"));
            Assert.Equal("mark", File.ReadAllText(folder + "out/mark.txt"));
            // Listing with a wrong password fails because -hp also hid the names.
            Assert.NotEqual(0, SevenZip("l -pwrong " + folder + "data.rar"));
            // A missing source makes rar fail, and the message must name it.
            Exception ex = Assert.ThrowsAny<Exception>(() => CoreInterface.Rar(password, folder + "gone.rar", "gone.txt", false, false));
            Assert.Contains("gone.txt", ex.Message);
        }

        [Fact]
        public void RegRefusesInvalidCodes()
        {
            Assert.Matches("^[0-9A-F]{16}$", CoreInterface.GetRegCode());
            Assert.Equal(CoreInterface.GetRegCode(), CoreInterface.GetRegCode());
            Assert.False(CoreInterface.Reg(""));
            Assert.False(CoreInterface.Reg("not base64!"));
            // Well-formed base64 that is not a valid signature must still be refused.
            Assert.False(CoreInterface.Reg(Convert.ToBase64String(new byte[128])));
            // This assumes no valid ActivCode is stored on the test machine.
            Assert.False(CoreInterface.IsReg());
        }

        [Fact]
        public void TrialEndsThirtyDaysOnAndRefusesAClockTurnedBack()
        {
            object start = Utils.GetConfigValue("StartTime"), last = Utils.GetConfigValue("LastTime");
            DateTime now = DateTime.Now;
            try
            {
                Utils.SaveConfigValue("StartTime", now.ToString("o"));
                // A LastTime one minute back passes the clock check and is moved to now.
                Utils.SaveConfigValue("LastTime", now.AddMinutes(-1).ToString("o"));
                Assert.True(CoreInterface.DateTimeIsMatch());
                Assert.False(CoreInterface.IsTimeOut());
                // Exact equality works because the "o" format round-trips full precision.
                Assert.Equal(now.AddDays(30), CoreInterface.GetEndTime());
                // A start 31 days back puts the end a day in the past.
                Utils.SaveConfigValue("StartTime", now.AddDays(-31).ToString("o"));
                Assert.True(CoreInterface.IsTimeOut());
                // A LastTime one day ahead stands for a clock turned back.
                Utils.SaveConfigValue("LastTime", now.AddDays(1).ToString("o"));
                Assert.False(CoreInterface.DateTimeIsMatch());
            }
            finally
            {
                Utils.SaveConfigValue("StartTime", start.ToString());
                Utils.SaveConfigValue("LastTime", last.ToString());
            }
        }
    }

    public class UtilsTests
    {
        [Fact]
        public void ExpFilesWritesHeaderAndTabSeparatedRows()
        {
            // The header holds three Chinese column titles, for original name, packed name and
            // password. Columns are tab-separated, and the file is read with Encoding.Default.
            string path = Path.GetTempFileName(), header = "原始名称\t压缩名称\t解压密码\n";
            Utils.ExpFiles(path, new List<RarFileInfo> { new RarFileInfo { FileName = "a.txt", RarName = "a.rar", Password = "p@1" } });
            Assert.Equal(header + "a.txt\ta.rar\tp@1\n", File.ReadAllText(path, Encoding.Default));
            // An empty list still writes the header and replaces the earlier contents.
            Utils.ExpFiles(path, new List<RarFileInfo>());
            Assert.Equal(header, File.ReadAllText(path, Encoding.Default));
        }

        [Fact]
        public void GetRandPasswordGivesTheLengthFromItsSet()
        {
            // All 200 characters must come from the allowed set, and a length of 0 gives an empty
            // string.
            Assert.Matches(@"^[A-Za-z0-9~!@#$%^&*()_+\-=<>?,.\[{\]}|]{200}$", Utils.GetRandPassword(200));
            Assert.Equal("", Utils.GetRandPassword(0));
        }

        [Fact]
        public void SavedSettingReadsBackAndMissingKeyReadsEmpty()
        {
            Utils.SaveConfigValue("TestKey", "value 1");
            Assert.Equal("value 1", Utils.GetConfigValue("TestKey"));
            // A missing key reads as an empty string, which the first-run checks in Core depend
            // on.
            Assert.Equal("", Utils.GetConfigValue("NoSuchKey"));
        }
    }
}
