/*
 * Reads a file's first two bytes and joins their decimal strings into one number, which is cast to
 * FileTypeEnum. Bytes 1 and 23 give "123", which becomes 123.
 */
using System.IO;

namespace OddishClientLib.Util
{
    internal class FileType
    {
        public static FileTypeEnum GetFileType(string filePath)
        {
            string fileCode = "";

            using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                BinaryReader reader = new BinaryReader(fs);

                // Files shorter than two bytes are classed UNKNOWN without being parsed.
                if (fs.Length < 2)
                {
                    return FileTypeEnum.UNKNOWN;
                }

                byte buffer = reader.ReadByte();
                fileCode = buffer.ToString();
                buffer = reader.ReadByte();
                fileCode += buffer.ToString();
                fs.Close();
            }
            return MappingFileTypeStringToEnum(fileCode);
        }

        private static FileTypeEnum MappingFileTypeStringToEnum(string typeString)
        {
            // The cast does not check the value, so a number with no named member still yields a
            // FileTypeEnum value.
            return (FileTypeEnum)int.Parse(typeString);
        }
    }
}
