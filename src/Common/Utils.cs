/*
 * Reads and writes appSettings entries in the executable's own configuration file, builds random
 * passwords from a fixed character set with a cryptographic generator, and exports archive records
 * to a tab-separated text file. ExpFiles copies each RarFileInfo's FileName, RarName and Password
 * into a three-column DataTable. DataTableToCsv then writes a header line and one line per row.
 * The config helpers reopen the configuration on every call, so a value saved by SaveConfigValue
 * is read back by the next GetConfigValue.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using FileBatchRar.Model;
using System.Configuration;

namespace FileBatchRar.Common
{
    public class Utils
    {
        public static object GetConfigValue(string key)
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // A missing key returns an empty string rather than null, so callers cannot tell an
            // absent key from one stored as empty.
            string value = string.Empty;
            if (config.AppSettings.Settings[key] != null)
            {
                value = config.AppSettings.Settings[key].Value;
            }
            return value;
        }

        public static void SaveConfigValue(string key, string value)
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // An existing key is updated in place and a new one is added;
            // ConfigurationSaveMode.Modified writes back only the changed settings.
            if (config.AppSettings.Settings[key] != null)
            {
                config.AppSettings.Settings[key].Value = value;
            }
            else
            {
                config.AppSettings.Settings.Add(key, value);
            }
            config.Save(ConfigurationSaveMode.Modified);
        }

        public static string GetRandPassword(int randLength)
        {
            string codeSerial = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz01234567890~!@#$%^&*()_+-=<>?,.[{]}|";
            StringBuilder randomCode = new StringBuilder();
            int arrayLen = codeSerial.Length;
            using (RNGCryptoServiceProvider rand = new RNGCryptoServiceProvider())
            {
                // One 4-byte buffer is refilled on every pass and read as an unsigned value,
                // giving one character per GetBytes call; a randLength of zero or less returns an
                // empty string.
                byte[] buffer = new byte[4];
                for (int i = 0; i < randLength; i++)
                {
                    rand.GetBytes(buffer);
                    // Modulo over a 4-byte value leaves a tiny bias toward the first characters of
                    // the set, since 2^32 is not a multiple of its length. For example, a value of
                    // 100 with this 88-character set picks index 12.
                    int randValue = (int)(BitConverter.ToUInt32(buffer, 0) % (uint)arrayLen);
                    randomCode.Append(codeSerial[randValue]);
                }
            }
            return randomCode.ToString();
        }


        public static void ExpFiles(string savePath, List<RarFileInfo> rarFiles)
        {
            // The order in which columns are added is the output column order, since
            // DataTableToCsv writes cells by index.
            DataTable table = new DataTable();
            table.Columns.Add("原始名称", typeof(string));
            table.Columns.Add("压缩名称", typeof(string));
            table.Columns.Add("解压密码", typeof(string));

            foreach (var file in rarFiles)
            {
                DataRow row = table.NewRow();
                row["原始名称"] = file.FileName;
                row["压缩名称"] = file.RarName;
                row["解压密码"] = file.Password;
                table.Rows.Add(row);
            }

            DataTableToCsv(table, savePath);
        }

        //dt转成csv 带键
        private static void DataTableToCsv(DataTable table, string file)
        {
            string title = "";

            // FileMode.Create overwrites any existing file at the path, and Encoding.Default
            // decides how the non-ASCII header text is stored.
            using (FileStream fs = new FileStream(file, FileMode.Create))
            {
                using (StreamWriter sw = new StreamWriter(new BufferedStream(fs), Encoding.Default))
                {
                    for (int i = 0; i < table.Columns.Count; i++)
                    {
                        title += table.Columns[i].ColumnName + "\t"; //栏位：自动跳到下一单元格
                    }
                    // Every name is followed by a tab, so the last character is cut and replaced
                    // by a newline: columns A, B, C give "A\tB\tC\t", which becomes "A\tB\tC\n".
                    title = title.Substring(0, title.Length - 1) + "\n";
                    sw.Write(title);
                    try
                    {
                        foreach (DataRow row in table.Rows)
                        {
                            string line = "";
                            for (int i = 0; i < table.Columns.Count; i++)
                            {
                                // Cell text is trimmed of surrounding whitespace and written
                                // without quoting, so tabs alone separate the values.
                                line += row[i].ToString().Trim() + "\t"; //内容：自动跳到下一单元格
                            }
                            line = line.Substring(0, line.Length - 1) + "\n";
                            sw.Write(line);
                        }
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }

                    sw.Close();
                    fs.Close();
                }
            }
        }
    }
}
