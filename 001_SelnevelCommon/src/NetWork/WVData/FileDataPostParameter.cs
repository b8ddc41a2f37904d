/*
 * Holds a file path, an offset, an overwrite flag and the file bytes for a file-data post, with a
 * copy constructor that duplicates another instance.
 */
using System;

namespace Selnevel.Common.NetWork.WVData
{
    public class FileDataPostParameter
    {
        public string FilePath
        {
            get;
            set;
        }
        public int Offset
        {
            get;
            set;
        }
        public bool OverWrite
        {
            get;
            set;
        }
        public byte[] FileData
        {
            get;
            set;
        }

        /// <summary>
        /// Defaults are an empty path, offset zero, overwrite on and no data; the copy constructor
        /// uses the same values when its source is null.
        /// </summary>
        public FileDataPostParameter()
        { 
            FilePath = string.Empty;
            Offset = 0;
            OverWrite = true;
            FileData = null;
        }

        public FileDataPostParameter(FileDataPostParameter setFileDataParam)
        {
            if (setFileDataParam != null)
            {
                FilePath = setFileDataParam.FilePath;
                Offset = setFileDataParam.Offset;
                OverWrite = setFileDataParam.OverWrite;

                // The bytes go into a new array of the same length, so changing the copy's bytes
                // leaves the source's bytes unchanged.
                if (setFileDataParam.FileData != null)
                {
                    FileData = new byte[setFileDataParam.FileData.Length];
                    Array.Copy(setFileDataParam.FileData, FileData, FileData.Length);
                }
                else
                {
                    FileData = null;
                }
            }
            else
            {
                FilePath = string.Empty;
                Offset = 0;
                OverWrite = true;
                FileData = null;
            }



        }
    }
}
