/*
 * Loads image files into a list, lets the user set a crop margin and filters on the selected
 * image, previews the crop, and writes cropped copies to an output folder. Adding and saving run
 * on a background task. That task builds preview images and changes the bound list through the UI
 * dispatcher, and IsBusy, ViewEnabled and the progress counters are toggled around the work. Each
 * DisplayImage carries its own Unsaved flag, SelectionMargin and filter flags, and these are what
 * the save step reads. Preview mode parks originals in each image's Backup* fields, and
 * CancelPreviewMode has to restore them before saving. The output folder is read from and written
 * back to Settings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using DRAVOLIX.Formats;
using DRAVOLIX.Formats.Base;
using DRAVOLIX.ImageHandling;
using DRAVOLIX.WPF.ViewModels.Base;
using GalaSoft.MvvmLight.CommandWpf;

namespace DRAVOLIX.WPF.ViewModels
{
    public class VMMainWindow : VMBase
    {
        /// <summary>
        /// Image currently shown and edited; the MainImage setter owns its lifetime and disposes it
        /// when another image replaces it.
        /// </summary>
        private DisplayImage _mainImage;
        private string _previewCropLabel;
        private ObservableCollection<DisplayImage> _imageList;
        private string _outputPath;
        private bool _applyCropToAll;
        private bool _addShowProgress;
        /// <summary>
        /// Add progress counters: total files picked and the 1-based index of the file being
        /// loaded, raised from the background task.
        /// </summary>
        private int _addNumberOfFiles;
        private int _addCurrentFileNumber;
        private bool _cropShowProgress;
        /// <summary>
        /// Crop progress counters: number of Unsaved images to save and the 1-based index of the
        /// one being saved.
        /// </summary>
        private int _cropNumberOfFiles;
        private int _cropCurrentFileNumber;
        private Rectangle _selectionRectangle;
        private double _imageDisplayWidth;
        private double _imageDisplayHeight;
        private double _selRectTop;
        private double _selRectLeft;
        private double _selRectWidth;
        private double _selRectHeight;

        /// <summary>
        /// Command backing fields, created lazily on first access by the matching Cmd* property
        /// getter.
        /// </summary>
        RelayCommand _cmdImageListAdd;
        RelayCommand _cmdImageListRemove;
        RelayCommand _cmdImageListRemoveAll;
        RelayCommand _cmdCropImagesToOutput;
        RelayCommand _cmdSetOutputPath;
        RelayCommand _cmdPreviewCrop;
        RelayCommand _cmdFilterBW;
        RelayCommand _cmdFilterAutoLevel;

        /// Preview button can change the image list to show cropped size
        public bool IsPreviewMode;

        /// <summary>
        /// Persisted settings; the constructor fills it from Settings.Read and SetOutputPath writes
        /// the chosen folder back.
        /// </summary>
        private Settings _settings;

        public VMMainWindow()
        {
            // The list is created before MainImage is set, and with IsPreviewMode still false the
            // null assignment only raises a change notification.
            ImageList = new ObservableCollection<DisplayImage>();
            MainImage = null;

            _settings = Settings.Read();
            OutputPath = _settings.OutputPath;
            PreviewCropLabel = "Preview";
        }

        #region Properties
        public DisplayImage MainImage
        {
            get { return _mainImage; }
            set
            {
                // The image that was shown before is disposed as soon as another one replaces it.
                if (_mainImage != null && _mainImage != value)
                {
                    _mainImage.Dispose();
                }
                _mainImage = value;
                RaisePropertyChanged(() => MainImage);

                // In preview mode, an image selected for the first time is cropped at once so the
                // view keeps showing crops; an image that already has a BackupImage was cropped
                // before and is left as is, so it is not cropped twice.
                if (IsPreviewMode && MainImage != null && MainImage.BackupImage == null)
                {
                    ApplyPreviewToMain();
                }
            }
        }
        public string PreviewCropLabel
        {
            get { return _previewCropLabel; }
            set
            {
                _previewCropLabel = value;
                RaisePropertyChanged(() => PreviewCropLabel);
            }
        }

        public ObservableCollection<DisplayImage> ImageList
        {
            get { return _imageList; }
            set
            {
                _imageList = value;
                RaisePropertyChanged(() => ImageList);
            }
        }

        public string OutputPath
        {
            get { return _outputPath; }
            set
            {
                _outputPath = value;
                RaisePropertyChanged(() => OutputPath);
            }
        }

        public bool ApplyCropToAll
        {
            get { return _applyCropToAll; }
            set
            {
                _applyCropToAll = value;
                RaisePropertyChanged(() => ApplyCropToAll);
                // Turning the option on copies the main image's margin to every image and marks
                // them all unsaved; turning it off reverts nothing.
                if (value && MainImage != null)
                {
                    ApplyCropToAllPictures();
                }
            }
        }

        /// <summary>
        /// Indicates if add progress should be shown
        /// </summary>
        public bool AddShowProgress
        {
            get { return _addShowProgress; }
            set
            {
                _addShowProgress = value;
                RaisePropertyChanged(() => AddShowProgress);
            }
        }

        public int AddNumberOfFiles
        {
            get { return _addNumberOfFiles; }
            set
            {
                _addNumberOfFiles = value;
                RaisePropertyChanged(() => AddNumberOfFiles);
            }
        }
        public int AddCurrentFileNumber
        {
            get { return _addCurrentFileNumber; }
            set
            {
                _addCurrentFileNumber = value;
                RaisePropertyChanged(() => AddCurrentFileNumber);
            }
        }

        /// <summary>
        /// Indicates if crop/save progress should be shown
        /// </summary>
        public bool CropShowProgress
        {
            get { return _cropShowProgress; }
            set
            {
                _cropShowProgress = value;
                RaisePropertyChanged(() => CropShowProgress);
            }
        }
        public int CropNumberOfFiles
        {
            get { return _cropNumberOfFiles; }
            set
            {
                _cropNumberOfFiles = value;
                RaisePropertyChanged(() => CropNumberOfFiles);
            }
        }
        public int CropCurrentFileNumber
        {
            get { return _cropCurrentFileNumber; }
            set
            {
                _cropCurrentFileNumber = value;
                RaisePropertyChanged(() => CropCurrentFileNumber);
            }
        }

        public Rectangle SelectionRectangle
        {
            get { return _selectionRectangle; }
            set
            {
                _selectionRectangle = value;
                RaisePropertyChanged(() => SelectionRectangle);
            }
        }
        public double ImageDisplayWidth
        {
            get { return _imageDisplayWidth; }
            set
            {
                _imageDisplayWidth = value;
                RaisePropertyChanged(() => ImageDisplayWidth);
            }
        }
        public double ImageDisplayHeight
        {
            get { return _imageDisplayHeight; }
            set
            {
                _imageDisplayHeight = value;
                RaisePropertyChanged(() => ImageDisplayHeight);
            }
        }

        public double SelRectTop
        {
            get { return _selRectTop; }
            set
            {
                _selRectTop = value;
                RaisePropertyChanged(() => SelRectTop);
            }
        }

        public double SelRectLeft
        {
            get { return _selRectLeft; }
            set
            {
                _selRectLeft = value;
                RaisePropertyChanged(() => SelRectLeft);
            }
        }

        public double SelRectWidth
        {
            get { return _selRectWidth; }
            set
            {
                _selRectWidth = value;
                RaisePropertyChanged(() => SelRectWidth);
            }
        }

        public double SelRectHeight
        {
            get { return _selRectHeight; }
            set
            {
                _selRectHeight = value;
                RaisePropertyChanged(() => SelRectHeight);
            }
        }

        /// <summary>
        /// Each command's can-execute predicate is a lambda, so it is re-evaluated against the
        /// current IsPreviewMode, MainImage or ImageList each time WPF asks.
        /// </summary>
        public RelayCommand CmdImageListAdd
        {
            get { return _cmdImageListAdd ?? (_cmdImageListAdd = new RelayCommand(ImageListAdd, () => ImageListCanAdd())); }
        }

        public RelayCommand CmdImageListRemove
        {
            get { return _cmdImageListRemove ?? (_cmdImageListRemove = new RelayCommand(ImageListRemove, () => ImageListCanRemove())); }
        }

        public RelayCommand CmdImageListRemoveAll
        {
            get { return _cmdImageListRemoveAll ?? (_cmdImageListRemoveAll = new RelayCommand(ImageListRemoveAll, () => ImageListCanRemoveAll())); }
        }

        public RelayCommand CmdCropImagesToOutput
        {
            // No can-execute predicate here; CropImagesToOutput checks for unsaved images itself
            // and shows a message box when there are none.
            get { return _cmdCropImagesToOutput ?? (_cmdCropImagesToOutput = new RelayCommand(CropImagesToOutput)); }
        }

        public RelayCommand CmdSetOutputPath
        {
            get { return _cmdSetOutputPath ?? (_cmdSetOutputPath = new RelayCommand(SetOutputPath)); }
        }

        public RelayCommand CmdPreviewCrop
        {
            get { return _cmdPreviewCrop ?? (_cmdPreviewCrop = new RelayCommand(ActionPreviewCrop, () => ActionCanPreviewCrop())); }
        }

        public RelayCommand CmdFilterBW
        {
            get { return _cmdFilterBW ?? (_cmdFilterBW = new RelayCommand(FilterBW, () => FilterCanApply())); }
        }

        public RelayCommand CmdFilterAutoLevel
        {
            get { return _cmdFilterAutoLevel ?? (_cmdFilterAutoLevel = new RelayCommand(FilterAutoLevel, () => FilterCanApply())); }
        }
        #endregion

        #region Actions

        #region List actions
        private bool ImageListCanAdd()
        {
            // Adding files is blocked while preview mode is on.
            return !IsPreviewMode;
        }

        private void ImageListAdd()
        {
            // The dialog filter string comes from the registered format managers.
            string extensions = Managers.Instance.GetExtensionList();
            var dlg = new Microsoft.Win32.OpenFileDialog() { Filter = extensions, CheckFileExists = true, Multiselect = true, RestoreDirectory = true };

            bool? dlgResult = dlg.ShowDialog();

            // Only an explicit false (cancel) returns; a null result goes on with whatever
            // FileNames holds, and zero files leaves the loop below empty.
            if (dlgResult.HasValue && !dlgResult.Value)
                return;

            List<string> files = dlg.FileNames.ToList();

            // The view is disabled until the continuation re-enables it, whether the task succeeds
            // or fails.
            IsBusy = true;
            ViewEnabled = false;
            AddNumberOfFiles = files.Count;
            AddCurrentFileNumber = 0;
            AddShowProgress = true;

            new System.Threading.Tasks.TaskFactory().StartNew(() =>
            {
                // Loaded images are collected in a local list and added to the bound
                // ObservableCollection in one dispatcher call afterwards, because the collection
                // is bound to the UI.
                var newList = new List<DisplayImage>();
                try
                {
                    files.ForEach(x =>
                    {
                        // Incremented before the file loads, so for 3 files the bar shows 1, 2, 3
                        // while each file is in progress.
                        ++AddCurrentFileNumber;

                        IFormatManager m = Managers.Instance.GetFromFile(x);
                        var newImg = new DisplayImage { Manager = m, FileName = Path.GetFileName(x), Unsaved = false };
                        newList.Add(newImg);

                        // Invoke is synchronous, so the preview ImageSource is created on the UI
                        // thread and assigned before the next file starts.
                        System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            newImg.PreviewImage = Manipulation.GetImageSource(newImg.Manager.GetPreviewBitmap());
                        }));

                        Thread.Yield();
                    });
                }
                catch (Exception)
                {
                    // Any exception ends the ForEach early; images already in newList are still
                    // added by the dispatcher call below.
                    System.Windows.MessageBox.Show("There's not enough memory to add more files!", "Add",
                        System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                }
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    { newList.ForEach(x => { ImageList.Add(x); }); }));

            }).ContinueWith(o =>
            {
                // The continuation runs once the task ends. The first list entry becomes the main
                // image, and it may be an image that was in the list before this add.
                AddShowProgress = false;
                if (ImageList.Count > 0)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => { MainImage = ImageList[0]; }));
                }
                IsBusy = false;
                ViewEnabled = true;
            });
        }

        private bool ImageListCanRemove()
        {
            return (MainImage != null);
        }

        private void ImageListRemove()
        {
            // Guarded by ImageListCanRemove, so MainImage is non-null here.
            MainImage.Dispose();
            ImageList.Remove(MainImage);
            MainImage = null;
            //Needed to free-up memory:
            GC.Collect();
        }

        private bool ImageListCanRemoveAll()
        {
            return (ImageList != null && ImageList.Any());
        }

        private void ImageListRemoveAll()
        {
            // Every image is disposed before the list is cleared, and then the selection is reset.
            foreach (var item in ImageList)
            {
                item.Dispose();
            }
            ImageList.Clear();
            MainImage = null;
            //Needed to free-up memory:
            GC.Collect();
        }
        #endregion

        private void CropImagesToOutput()
        {
            // Only images flagged Unsaved (given a margin, a filter or the apply-to-all option)
            // get saved.
            if (!ImageList.Any(x => x.Unsaved == true))
            {
                System.Windows.MessageBox.Show("No images with cropping parameters!");
                return;
            }
            
            // Leaving preview mode first restores each image's original Image and SelectionMargin,
            // so the margins read below are the user's ones.
            CancelPreviewMode();

            IsBusy = true;
            ViewEnabled = false;
            CropNumberOfFiles = ImageList.Count(x => x.Unsaved == true);
            CropCurrentFileNumber = 0;
            CropShowProgress = true;

            // Counted inside the background task and read by the continuation, which runs after
            // the task has finished.
            int failed = 0;
            new System.Threading.Tasks.TaskFactory().StartNew(() =>
            {
                foreach (var img in ImageList.Where(x => x.Unsaved == true))
                {
                    CropCurrentFileNumber++;
                    try
                    {
                        // The full bitmap is taken again from the format manager, not from the
                        // displayed image. For that reason the filters are reapplied here from the
                        // image's flags, in order: crop, grayscale, auto level.
                        Bitmap bmp = img.Manager.GetBitmap();
                        // The margin is converted to a pixel rectangle against the full bitmap's
                        // size, so it does not depend on display scaling.
                        Rectangle rec = WPFTools.GeneralTools.ConvertMargintoRectangle(img.SelectionMargin, new Size(bmp.Width, bmp.Height));
                        bmp = Manipulation.Crop(bmp, rec);
                        if (img.FilterBlackAndWhite) bmp = Manipulation.Grayscale(bmp);
                        if (img.FilterAutoBalance) bmp = Manipulation.AutoLevel(bmp);
                        // fn is the output path that SaveAs writes to, built from OutputPath and
                        // the image's current file name.
                        var fn = WPFTools.GeneralTools.CreateFileWithUniqueName(OutputPath, img.FileName, 1024);
                        // The manager now holds the cropped bitmap, so the preview rebuilt below
                        // comes from the saved result.
                        img.Manager.SetBitmap(bmp);
                        img.Manager.SaveAs(fn);

                        //Reload File
                        img.FileName = Path.GetFileName(fn);
                        // After a save the image is reset: no pending margin, no filter work
                        // queued through Unsaved, and Image cleared. It now refers to the newly
                        // written file name.
                        img.Unsaved = false;
                        img.SelectionMargin = CropMargin.Empty;
                        img.Image = null;
                        System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            img.PreviewImage = Manipulation.GetImageSource(img.Manager.GetPreviewBitmap());
                        }));

                        Thread.Yield();
                    }
                    catch (Exception ex)
                    {
                        // A failure skips only this image and the loop goes on. WriteAllText
                        // overwrites the log each time, so after several failures only the last
                        // error is kept.
                        failed++;
                        string errorText = WPFTools.GeneralTools.GetNestedException(ex);
                        string filepath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "cropper_log.txt");
                        File.WriteAllText(filepath, errorText);
                    }
                }
            }).ContinueWith(o =>
            {
                CropShowProgress = false;
                IsBusy = false;
                ViewEnabled = true;
                // With failed at 0 a success box is shown; otherwise the count is reported, e.g. 2
                // failures out of 5 saves shows "2 file(s) could not be saved".
                if (failed == 0)
                    System.Windows.MessageBox.Show("All files have been saved!", "Save to output path", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                else
                    System.Windows.MessageBox.Show(failed + " file(s) could not be saved, see cropper_log.txt in the documents folder.", "Save to output path", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
            });
        }

        private void SetOutputPath()
        {
            // Cancelling the folder dialog leaves OutputPath and the saved settings unchanged.
            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
            System.Windows.Forms.DialogResult dlgResult = dlg.ShowDialog();
            if (dlgResult == System.Windows.Forms.DialogResult.OK)
            {
                OutputPath = dlg.SelectedPath;
                _settings.OutputPath = OutputPath;
                _settings.Save();
            }
        }

        public bool ActionCanPreviewCrop()
        {
            // Leaving preview mode is always possible; entering it needs a main image to crop.
            return IsPreviewMode || MainImage != null;
        }

        private void ApplyPreviewToMain()
        {
            // Image, PreviewImage and SelectionMargin are kept in the backup fields so
            // CancelPreviewMode can restore them; a non-null BackupImage also tells the MainImage
            // setter this image has been previewed. Requires MainImage and its Image to be
            // non-null.
            MainImage.BackupImage = MainImage.Image;
            MainImage.BackupPreviewImage = MainImage.PreviewImage;
            MainImage.BackupSelectionMargin = MainImage.SelectionMargin;
            // The margin is converted against the displayed image's Width and Height, truncated to
            // int. Only Image is replaced with the crop, and PreviewImage keeps the full picture.
            Rectangle rec = WPFTools.GeneralTools.ConvertMargintoRectangle(MainImage.SelectionMargin, new Size((int)MainImage.Image.Width, (int)MainImage.Image.Height));
            Bitmap bmp = Manipulation.Crop(Manipulation.GetBitmap(MainImage.Image), rec);
            MainImage.Image = Manipulation.GetImageSource(bmp);
        }

        /// <summary>
        /// Toggles preview mode, and PreviewCropLabel shows the action the next click will take.
        /// Entering needs at least one unsaved image in the list, though the main image itself may
        /// have no margin.
        /// </summary>
        public void ActionPreviewCrop()
        {
            if (!IsPreviewMode)
            {
                if (!ImageList.Any(x=>x.Unsaved==true))
                {
                    System.Windows.MessageBox.Show("No images with cropping parameters!");
                    return;
                }
                IsPreviewMode = true;
                ApplyPreviewToMain();
                PreviewCropLabel = "Original";
            }
            else
            {
                CancelPreviewMode();
            }
        }

        public void CancelPreviewMode()
        {
            // Does nothing outside preview mode. Images with a backup get their originals back,
            // and backups are cleared on every item so the next preview starts fresh.
            if (IsPreviewMode)
            {
                foreach (var item in ImageList)
                {
                    if (item.BackupImage != null)
                    {
                        item.Image = item.BackupImage;
                        item.PreviewImage = item.BackupPreviewImage;
                        item.SelectionMargin = item.BackupSelectionMargin;
                    }
                    item.BackupImage = null;
                    item.BackupPreviewImage = null;
                    item.BackupSelectionMargin = CropMargin.Empty;
                }
                PreviewCropLabel = "Preview";
                IsPreviewMode = false;
            }
        }

        private bool FilterCanApply()
        {
            return (MainImage != null);
        }

        private void FilterBW()
        {
            // The filter is applied to both the displayed image and its list preview, and its flag
            // is set so the save step repeats it on the full bitmap. Running it again filters the
            // displayed image again, while the flag just stays true.
            Bitmap bmp = Manipulation.Grayscale(Manipulation.GetBitmap(MainImage.Image));
            MainImage.Image = Manipulation.GetImageSource(bmp);
            bmp = Manipulation.Grayscale(Manipulation.GetBitmap(MainImage.PreviewImage));
            MainImage.PreviewImage = Manipulation.GetImageSource(bmp);
            MainImage.Unsaved = true;
            MainImage.FilterBlackAndWhite = true;
        }

        private void FilterAutoLevel()
        {
            // Same pattern as FilterBW, with AutoLevel and the FilterAutoBalance flag.
            Bitmap bmp = Manipulation.AutoLevel(Manipulation.GetBitmap(MainImage.Image));
            MainImage.Image = Manipulation.GetImageSource(bmp);
            bmp = Manipulation.AutoLevel(Manipulation.GetBitmap(MainImage.PreviewImage));
            MainImage.PreviewImage = Manipulation.GetImageSource(bmp);
            MainImage.Unsaved = true;
            MainImage.FilterAutoBalance = true;
        }

        private Rectangle GetSelectionRectangle()
        {
            double dx = ImageDisplayWidth/MainImage.Image.Width;
            double dy = ImageDisplayHeight/MainImage.Image.Height;
            return new Rectangle((int) (SelRectLeft*dx), (int) (SelRectTop*dy), (int) (SelRectWidth*dx),
                (int) (SelRectHeight*dy));
        }

        public void ApplyCropToAllPictures()
        {
            // The main image's margin is assigned to every entry, the main one included, and all
            // are marked Unsaved so CropImagesToOutput saves all of them.
            var margin = MainImage.SelectionMargin;
            foreach (var item in ImageList)
            {
                item.SelectionMargin = margin;
                item.Unsaved = true;
            }
        }
        #endregion

        /// <summary>
        /// Required by VMBase; this view model does nothing when parameters are loaded.
        /// </summary>
        public override void ParametersLoaded()
        {
        }
    }
}
