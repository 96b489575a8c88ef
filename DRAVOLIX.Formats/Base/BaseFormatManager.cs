/*
 * Holds one file's path and raw bytes for a format handler. LoadFile stores the path and reads the
 * whole file into ImageData, and Reload rereads it from the stored path. Save and SaveAs write
 * ImageData back as it is. Subclasses turn those bytes into bitmaps and back, and extension checks
 * match against their FileExtensionList without regard to case.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

namespace DRAVOLIX.Formats.Base
{
    internal abstract class BaseFormatManager : IFormatManager
    {
        private string _filePath = string.Empty;

        private bool _fileLoaded = false;

        private byte[] _imageData = null;

        public abstract List<string> FileExtensionList { get; }

        public void LoadFile(string filePath)
        {
            _filePath = filePath;

            Load();
        }

        public void Reload()
        {
            Load();
        }

        /// <summary>
        /// The loaded flag is set only after the read succeeds, so a failed read leaves FileLoaded
        /// as it was.
        /// </summary>
        private void Load()
        {
            _imageData = File.ReadAllBytes(_filePath);

            _fileLoaded = true;
        }

        public bool FileLoaded => _fileLoaded;

        public string FilePath => _filePath;

        public string FileName => Path.GetFileName(_filePath);

        public string Directory => Path.GetDirectoryName(_filePath);

        public byte[] ImageData { get => _imageData; set => _imageData = value; }

        public abstract void SetBitmap(Bitmap bitmap);

        public abstract Bitmap GetBitmap();

        public abstract Bitmap GetPreviewBitmap();

        public abstract Bitmap GetBigPreviewBitmap();

        public void Save()
        {
            File.WriteAllBytes(_filePath, _imageData);
        }

        public void SaveAs(string newFilePath)
        {
            // The path changes only after the write succeeds, so if this throws, Save keeps
            // writing to the old file.
            File.WriteAllBytes(newFilePath, _imageData);
            _filePath = newFilePath;
        }

        public bool CanHandleExtension(string extension)
        {
            // Both sides are lowercased, so ".PNG" matches ".png"; the leading dot must be present
            // on both.
            return FileExtensionList.Any(x => x.ToLowerInvariant() == extension.ToLowerInvariant());
        }

        public bool CanHandleFile(string fileName)
        {
            return CanHandleExtension(Path.GetExtension(fileName));
        }

        #region IDisposable Support

        public void Dispose()
        {
            _imageData = null;
        }

        #endregion
    }
}
