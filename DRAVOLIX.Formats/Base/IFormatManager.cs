/*
 * Contract for a file format handler: extension matching, loading a file by path, converting its
 * bytes to and from full-size or preview bitmaps, and saving.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace DRAVOLIX.Formats.Base
{
    public interface IFormatManager : IDisposable
    {
        List<string> FileExtensionList { get; }

        bool CanHandleExtension(string extension);

        bool CanHandleFile(string fileName);

        void LoadFile(string filePath);

        void Reload();

        void SetBitmap(Bitmap bitmap);

        Bitmap GetBitmap();

        Bitmap GetPreviewBitmap();

        Bitmap GetBigPreviewBitmap();

        void Save();

        void SaveAs(string filePath);
    }
}
