/*
 * Provides two file helpers: one hashes a file's contents with MD5 into an uppercase hex string,
 * and one creates the folder a given file path would live in.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Security.Cryptography;

namespace BelmeDex.Common
{
    public class FileUtil
    {
        public static string GetMd5HashFromFile(string filePath)
        {
            try
            {
                byte[] b = null;
                // The file is opened read-only. A missing file, a locked file or any other
                // exception makes the method return an empty string instead of throwing, so
                // callers must treat "" as failure.
                using (FileStream file = new FileStream(filePath, FileMode.Open,  FileAccess.Read))
                {
                    MD5 md5 = new MD5CryptoServiceProvider();
                    b = md5.ComputeHash(file);
                    md5.Dispose();
                    file.Close();
                }

                StringBuilder stringBuilder = new StringBuilder();
                foreach (byte bt in b)
                {
                    // "X2" writes each byte as two uppercase hex digits, so the 16-byte MD5 digest
                    // becomes 32 characters.
                    stringBuilder.Append(bt.ToString("X2"));
                }
                return stringBuilder.ToString();
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// 创建目录
        /// </summary>
        /// <param name="filePath"></param>
        public static void CreateDirectory(string filePath)
        {
            // Takes only the directory part of the path, e.g. "out\\a\\b.txt" gives "out\\a".
            // Directory.CreateDirectory also creates any missing parent folders.
            string dirPath = Path.GetDirectoryName(filePath);
            if (!Directory.Exists(dirPath))
                Directory.CreateDirectory(dirPath);
        }
    }
}
