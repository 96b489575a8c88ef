/*
 * Holds the state of one image open in the editor: the displayed image and its preview, the format
 * manager that decodes it, the file name, the unsaved flag, the crop selection, size labels, and
 * backup copies. Image is built lazily: on the first read after it is null, it asks the manager
 * for the big preview bitmap, applies the enabled filters and caches the result. The filter flags
 * are only read during that rebuild, so changing them has no effect until Image is set to null.
 * Each other setter raises PropertyChanged for bindings. Dispose releases the images and the
 * manager, which this object owns.
 */
using System;
using GalaSoft.MvvmLight;
using System.Windows.Media;
using DRAVOLIX.ImageHandling;
using DRAVOLIX.Formats.Base;
using System.Drawing;

namespace DRAVOLIX.WPF.ViewModels
{
    public class DisplayImage : ObservableObject, IDisposable
    {
        private ImageSource _image;
        private ImageSource _previewImage;
        private IFormatManager _manager = null;
        private string _fileName;
        private bool _unsaved = false;
        private CropMargin _selectionMargin;
        private string _originalSizeString;
        private string _croppedSizeString;

        public ImageSource Image 
        {
            get
            {
                // An image built here does not raise PropertyChanged or update OriginalSizeString;
                // only the setter does both.
                if (_image == null)
                {
                    Bitmap image = Manager.GetBigPreviewBitmap();

                    // Auto-level runs before grayscale when both filters are on.
                    if (FilterAutoBalance)
                        image = Manipulation.AutoLevel(image);

                    if (FilterBlackAndWhite)
                        image = Manipulation.Grayscale(image);

                    _image = Manipulation.GetImageSource(image);
                }
                return _image;
            }
            set
            {
                _image = value;
                RaisePropertyChanged(() => Image);
                // N0 uses the current culture's group separator; under en-US a 1920 by 1080 image
                // gives "1,920 x 1,080".
                if (_image != null)
                    OriginalSizeString = String.Format("{0:N0} x {1:N0}", _image.Width, _image.Height);
            }
        }

        public ImageSource PreviewImage 
        {
            get
            {
                return _previewImage;
            }
            set
            {
                _previewImage = value;
                RaisePropertyChanged(() => PreviewImage);
            }
        }

        public IFormatManager Manager
        {
            get
            {
                return _manager;
            }

            set
            {
                _manager = value;
                RaisePropertyChanged(() => Manager);
            }
        }

        public string FileName
        {
            get 
            {
                return _fileName;
            }

            set 
            {
                _fileName = value;
                RaisePropertyChanged(() => FileName);
            }
        }

        public bool Unsaved
        {
            get 
            {
                return _unsaved;
            }
            set
            {
                _unsaved = value;
                RaisePropertyChanged(() => Unsaved);
            }
        }

        public CropMargin SelectionMargin 
        {
            get
            {
                return _selectionMargin;
            }

            set
            {
                _selectionMargin = value;
                RaisePropertyChanged(() => SelectionMargin);
            }
        }

        /// <summary>
        /// Para undo
        /// </summary>
        public ImageSource BackupImage { get; set; }
        public ImageSource BackupPreviewImage { get; set; }
        public CropMargin BackupSelectionMargin { get; set; }

        public string OriginalSizeString 
        {
            get
            {
                return _originalSizeString;
            }
            set
            {
                _originalSizeString = value;
                RaisePropertyChanged(() => OriginalSizeString);
            }
        }

        public string CroppedSizeString
        {
            get
            {
                return _croppedSizeString;
            }
            set
            {
                _croppedSizeString = value;
                RaisePropertyChanged(() => CroppedSizeString);
            }
        }

        public bool FilterBlackAndWhite { get; set; }

        public bool FilterAutoBalance { get; set; }

        /// <summary>
        /// Manager must be non-null.
        /// </summary>
        public void Dispose()
        {
            // Going through the setter raises PropertyChanged, so bound views let go of the image.
            Image = null;
            BackupImage = null;
            BackupPreviewImage = null;
            Manager.Dispose();
        }
    }
}
