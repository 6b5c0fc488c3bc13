using System;
using System.IO;
using BraneDor.Repository.FileStorage;

namespace BraneDor.Repository.Database.Model
{
    /// <summary>
    /// A file of the file store: a row of the StorageEntity table. FileName is the stored
    /// file's path, which File opens.
    /// </summary>
    public class StorageEntity : IStorageEntity
    {
        public long Id { get; set; }

        public string FileName { get; set; }

        public FileInfo File
        {
            get { return FileName == null ? null : new FileInfo(FileName); }
        }

        public string Type { get; set; }

        public string OriginalName { get; set; }

        public DateTime UploadingFileDate { get; set; }

        public EFileStatus FileStatus { get; set; }

        public string Comments { get; set; }
    }
}
