/*
 * Keeps a map from file path to the MD5 of the last unsigned content sent for signing, saved as an
 * XML file in the signing cache folder. Every read and write first reloads the whole map from
 * disk, and every write rewrites the whole file, so the file rather than memory carries state
 * between calls. Init must run before either public method because the file path is built from
 * cacheDir.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using OddishClientLib.Util;

namespace OddishClientLib.DigitalSignature
{
    class DigitalSignatureDatabase
    {
        private static SerializableDictionary<string, DigitalSignatureDatabaseItem> dicForFiles = new SerializableDictionary<string, DigitalSignatureDatabaseItem>();
        private static string cacheFolderName = "__SignedCache";
        private static string dbFileName = "_sign_dic.xml";
        private static string cacheDir = "";
        private static string currentDir = "";

        private static string GetDbFilePath()
        {
            return cacheDir + "\\" + dbFileName;
        }


        public static void Init()
        {
            // The cache path comes from the process's current directory, the same base
            // DigitalSignatureManager.CurrentCacheDir uses, so both move if the current directory
            // changes.
            currentDir = Directory.GetCurrentDirectory();
            cacheDir = currentDir + "\\" + cacheFolderName;
            Directory.CreateDirectory(cacheDir);
        }


        public static byte[] GetMd5ByFilePath(string filePath)
        {
            UpdateFromFile();

            return dicForFiles.TryGetValue(filePath, out var itemFromDb) ? itemFromDb.Md5 : null;
        }


        public static void UpdateMd5ByFilePath(string filePath, byte[] md5)
        {
            UpdateFromFile();
            try
            {
                if (dicForFiles.ContainsKey(filePath))
                    dicForFiles[filePath] = new DigitalSignatureDatabaseItem(md5);
                else
                    dicForFiles.Add(filePath, new DigitalSignatureDatabaseItem(md5));
            }
            catch (Exception)
            {
                // If the in-memory change throws, the file is left as it was.
                return;
            }

            UpdateToFile();
        }

        private static void UpdateToFile()
        {
            // FileMode.Create truncates the file before serializing, so if Serialize throws, only
            // the error is printed and the earlier content is not kept.
            using (var file = new FileStream(GetDbFilePath(), FileMode.Create)) {
                var xmlSerializer = new XmlSerializer(typeof (SerializableDictionary<string, DigitalSignatureDatabaseItem>));
                try {
                    xmlSerializer.Serialize(file, dicForFiles);
                }
                catch (Exception e) {
                    Console.WriteLine("UpdateToFile Err : {0}", e.Message);
                }
                file.Close();
            }
        }

        private static bool UpdateFromFile()
        {
            // OpenOrCreate makes an empty file on first use, and deserializing that fails. On any
            // failure the current in-memory map is kept and false is returned, a result the
            // callers ignore.
            using (var file = new FileStream(GetDbFilePath(), FileMode.OpenOrCreate))
            {
                var xmlSerializer = new XmlSerializer(typeof (SerializableDictionary<string, DigitalSignatureDatabaseItem>));
                try
                {
                    dicForFiles = (SerializableDictionary<string, DigitalSignatureDatabaseItem>) xmlSerializer.Deserialize(file);
                }
                catch
                {
                    file.Close();
                    return false;
                }
                file.Close();
                return true;
            }
        }
    }
}
