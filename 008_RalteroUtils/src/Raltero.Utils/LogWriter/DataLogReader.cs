/*
 * Loads a whole file into memory at construction and hands it back in chunks, keeping a read
 * position across calls. ReadData returns bytes up to and including the next delimiter, which is
 * zero unless one is given, or up to the end of the file. Read decodes that same chunk as UTF-8.
 * HasMoreData reports whether the position is still before the end.
 */
using System;
using System.Collections.Generic;

namespace Raltero.Utils.LogWriter
{
    [Serializable]
    public class DataLogReader
    {
        private byte dataDelimiter;

        private byte[] fileData;

        private int currentReadIndex;

        public DataLogReader(string filePath, byte? delimiter = null)
        {
            Validation.CheckString(filePath, "filePath");
            currentReadIndex = 0;
            fileData = FileIOHelper.ReadFile(filePath);
            if (delimiter.HasValue)
            {
                dataDelimiter = delimiter.Value;
            }
            else
            {
                dataDelimiter = 0;
            }
        }

        public byte[] ReadData()
        {
            // If the file data is null, the method returns null instead of an array.
            if (IsValid())
            {
                var list = new List<byte>();
                // -1 marks the end of the data and cannot match a real byte, because bytes are
                // 0–255. With data {65,0,66} and delimiter 0, calls return {65,0}, then {66}, then
                // an empty array.
                int num = currentReadIndex < fileData.Length ? fileData[currentReadIndex] : -1;
                while (num != -1)
                {
                    var item = fileData[currentReadIndex++];
                    list.Add(item);
                    if (item == dataDelimiter)
                    {
                        break;
                    }

                    num = currentReadIndex < fileData.Length ? fileData[currentReadIndex] : -1;
                }

                return list.ToArray();
            }

            return null;
        }

        public string Read()
        {
            if (IsValid())
            {
                return System.Text.Encoding.UTF8.GetString(ReadData());
            }

            return null;
        }

        public bool HasMoreData()
        {
            if (IsValid())
            {
                return currentReadIndex < fileData.Length;
            }

            return false;
        }

        public bool IsValid() => fileData != null;
    }
}
