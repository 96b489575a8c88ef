/*
 * Lets the user mark a crop rectangle over the displayed image and keeps it as percentage margins
 * on the view model's current image. A left-button press on the image starts a zero-sized box,
 * mouse moves stretch it, and release hands it to SetMargin. A press on the box instead drags it
 * inside the image bounds. SetMargin turns the box's pixel position into percentages, and
 * RefreshMargin turns stored percentages back into a pixel box whenever the image or window
 * resizes or the image binding updates. The mouseDown and moving flags, with their anchor points,
 * carry the gesture state between these handlers.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Threading;

using DRAVOLIX.WPF.ViewModels;
using DRAVOLIX.ImageHandling;

namespace DRAVOLIX.WPF.Views
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private VMMainWindow _viewModel;
        private bool previewMode = true;


        public MainWindow()
        {
            this.InitializeComponent();
            // DataContext is read once InitializeComponent has loaded the XAML, and the as-cast
            // leaves the field null if the context is not a VMMainWindow.
            this._viewModel = this.DataContext as VMMainWindow;
        }

        /// <summary>
        /// Pixel offsets are truncated to int before becoming percentages of the rendered size:
        /// with ActualWidth 400, a box at left 40 and width 200 gives left 40 and right 160, stored
        /// as Left 10 and Right 40. Storing percentages keeps the crop independent of the current
        /// display size.
        /// </summary>
        private void SetMargin()
        {
            int left = (int)Canvas.GetLeft(selectionBox);
            int right = (int)(image.ActualWidth - Canvas.GetLeft(selectionBox) - selectionBox.Width);
            int top = (int)Canvas.GetTop(selectionBox);
            int bottom = (int)(image.ActualHeight - Canvas.GetTop(selectionBox) - selectionBox.Height);

            CropMargin margin = new CropMargin() { Left = (left * 100) / image.ActualWidth , Right = (right * 100) / image.ActualWidth, Top = (top * 100) / image.ActualHeight, Bottom = (bottom * 100) / image.ActualHeight };

            _viewModel.MainImage.SelectionMargin = margin;
            _viewModel.MainImage.Unsaved = true;

            // With the checkbox on, the view model copies the crop to the other pictures.
            // RefreshMargin then redraws the box from the stored values, snapping it to what the
            // percentages reproduce.
            if (this.applyCropToAll.IsChecked.Value)
            {
                _viewModel.ApplyCropToAllPictures();
            }
            RefreshMargin();
        }

        /// <summary>
        /// Rebuilds the on-screen box from the stored percentages. In preview mode or with no image
        /// the box is only hidden and the margin is kept. An empty margin, or one whose sides meet
        /// or cross, is cleared.
        /// </summary>
        private void RefreshMargin()
        {
            if (_viewModel.IsPreviewMode)
            {
                selectionBox.Visibility = Visibility.Hidden;
                return;
            }
            if (_viewModel.MainImage == null)
            {
                selectionBox.Visibility = Visibility.Hidden;
                return;
            }

            if (_viewModel.MainImage.SelectionMargin.Equals(CropMargin.Empty))
            {
                ClearSelection();
                return;
            }

            CropMargin margin = _viewModel.MainImage.SelectionMargin;
            // Example: with ActualWidth 500, Left 10 and Right 40 give left 50 and right 200, so
            // the box starts at x 50 with width 250.
            int left = (int)((margin.Left * image.ActualWidth) / 100);
            int right = (int)((margin.Right * image.ActualWidth) / 100);
            int top = (int)((margin.Top * image.ActualHeight) / 100);
            int bottom = (int)((margin.Bottom * image.ActualHeight) / 100);

            double x = left;
            double width = image.ActualWidth - right - x;
            double y = top;
            double height = image.ActualHeight - bottom - y;

            if (width <= 0 || height <= 0)
            {
                ClearSelection();
                return;
            }

            Canvas.SetLeft(selectionBox, x);
            Canvas.SetTop(selectionBox, y);
            selectionBox.Width = width;
            selectionBox.Height = height;
            selectionBox.Visibility = Visibility.Visible;
            // The size label shows the box in display pixels, not source-image pixels.
            croppedSizeString.Text = string.Format("{0:N0} x {1:N0}", width, height);
        }

        /// <summary>
        /// Hides the box first, so it disappears even when no image is loaded, and then resets the
        /// stored margin to CropMargin.Empty.
        /// </summary>
        private void ClearSelection()
        {
            this.selectionBox.Visibility = Visibility.Hidden;
            if (this._viewModel == null || this._viewModel.MainImage == null)
            {
                return;
            }
            this._viewModel.MainImage.SelectionMargin = CropMargin.Empty;
        }

        #region event handling
        /// <summary>
        /// The flag marks a draw gesture in progress, and mouseDownPos is the fixed corner that
        /// later moves stretch the box from.
        /// </summary>
        bool mouseDown = false;
        Point mouseDownPos;
        private void image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a plain left press starts drawing; a press with the right button also down is
            // ignored. Presses outside the rendered image area are ignored too.
            if ((e.LeftButton == MouseButtonState.Pressed) && (e.RightButton != MouseButtonState.Pressed))
            {
                if (_viewModel.IsPreviewMode)
                {
                    return;
                }
                Point pos = e.GetPosition(image);
                if ((pos.X < 0) || (pos.X > image.RenderSize.Width) || (pos.Y < 0) || (pos.Y > image.RenderSize.Height))
                {
                    return;
                }
                mouseDown = true;
                mouseDownPos = e.GetPosition(image);
                // Capturing the mouse keeps move and release events coming to the image when the
                // pointer leaves it during the drag.
                image.CaptureMouse();
                Canvas.SetLeft(selectionBox, mouseDownPos.X);
                Canvas.SetTop(selectionBox, mouseDownPos.Y);
                selectionBox.Width = 0;
                selectionBox.Height = 0;
                selectionBox.Visibility = Visibility.Visible;
            }
        }

        bool selected = false;
        private void image_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (mouseDown && (e.LeftButton != MouseButtonState.Pressed))
            {
                mouseDown = false;
                image.ReleaseMouseCapture();
                // A click without a drag leaves a zero width or height, and that clears any
                // existing selection instead of saving an empty box.
                if ((selectionBox.Width == 0) || (selectionBox.Height == 0))
                {
                    selected = false;
                    ClearSelection();
                    return;
                }

                selected = true;

                SetMargin();
            }


        }

        private void image_MouseMove(object sender, MouseEventArgs e)
        {
            Point currentPos = e.GetPosition(image);

            // The readout scales display coordinates to source-image pixels: with Image.Width 2000
            // and ActualWidth 500 the factor is 4, so a pointer at x 125 shows 500.
            double widthCorrect = _viewModel.MainImage.Image.Width / image.ActualWidth;
            double heightCorrect = _viewModel.MainImage.Image.Height / image.ActualHeight;

            positioString.Text = string.Format("{0:N0} - {1:N0}", (int)(currentPos.X * widthCorrect), (int)(currentPos.Y * heightCorrect));

            if (mouseDown && (e.LeftButton == MouseButtonState.Pressed) && (e.RightButton != MouseButtonState.Pressed))
            {

                // Each axis updates only while the pointer stays within the rendered image on that
                // axis, so the box keeps its last in-bounds extent. The anchor and current point
                // are ordered so the box's left and top are the smaller coordinates: pressing at x
                // 300 and moving to x 100 gives left 100 and width 200.
                if ((currentPos.X >= 0) && (currentPos.X <= image.RenderSize.Width))
                {
                    if (mouseDownPos.X < currentPos.X)
                    {
                        Canvas.SetLeft(selectionBox, mouseDownPos.X);
                        selectionBox.Width = currentPos.X - mouseDownPos.X;
                    }
                    else
                    {
                        Canvas.SetLeft(selectionBox, currentPos.X);
                        selectionBox.Width = mouseDownPos.X - currentPos.X;
                    }
                }

                if ((currentPos.Y >= 0) && (currentPos.Y <= image.RenderSize.Height))
                {
                    if (mouseDownPos.Y < currentPos.Y)
                    {
                        Canvas.SetTop(selectionBox, mouseDownPos.Y);
                        selectionBox.Height = currentPos.Y - mouseDownPos.Y;
                    }
                    else
                    {
                        Canvas.SetTop(selectionBox, currentPos.Y);
                        selectionBox.Height = mouseDownPos.Y - currentPos.Y;
                    }
                }
            }
        }

        bool moving = false;
        Point mouseDownMovePos;
        private void selectionBox_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if ((e.LeftButton == MouseButtonState.Pressed) && (e.RightButton != MouseButtonState.Pressed))
            {
                // This flag is separate from mouseDown, so moving the box runs a different path
                // from drawing a new one.
                moving = true;
                mouseDownMovePos = e.GetPosition(image);
                // As on the image, capture keeps the drag going when the pointer leaves the box.
                selectionBox.CaptureMouse();
            }
        }

        private void selectionBox_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (moving)
            {
                moving = false;
                selectionBox.ReleaseMouseCapture();
                // The moved box is turned back into percentages, just as a new selection is on
                // release.
                SetMargin();
            }
        }

        private void selectionBox_MouseMove(object sender, MouseEventArgs e)
        {
            Point currentPos = e.GetPosition(image);

            double widthCorrect = _viewModel.MainImage.Image.Width / image.ActualWidth;
            double heightCorrect = _viewModel.MainImage.Image.Height / image.ActualHeight;

            positioString.Text = string.Format("{0:N0} - {1:N0}", (int)(currentPos.X * widthCorrect), (int)(currentPos.Y * heightCorrect));

            if (moving && (e.LeftButton == MouseButtonState.Pressed) && (e.RightButton != MouseButtonState.Pressed))
            {
                // The offset is measured from the previous move event, and the reference point is
                // reset afterwards, so each event adds only the new movement. The box stays inside
                // the image.
                double deltaX = currentPos.X - mouseDownMovePos.X;
                double deltaY = currentPos.Y - mouseDownMovePos.Y;
                // Example of the clamp: with ActualWidth 500 and box width 200, left 280 plus a
                // delta of 50 is limited to 300, so the right edge stays on the image.
                Canvas.SetLeft(selectionBox, Math.Max(0, Math.Min(image.ActualWidth - selectionBox.Width, Canvas.GetLeft(selectionBox) + deltaX)));
                Canvas.SetTop(selectionBox, Math.Max(0, Math.Min(image.ActualHeight - selectionBox.Height, Canvas.GetTop(selectionBox) + deltaY)));
                mouseDownMovePos = currentPos;
            }
        }
        #endregion

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // The link's absolute URI is handed to a new process, and marking the event handled
            // keeps WPF from navigating to it itself.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        private void image_SourceUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {

        }

        private void image_TargetUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
            // Fires when a binding pushes a new value into the image, so the box is rebuilt from
            // that image's stored margin.
            RefreshMargin();
        }

        /// <summary>
        /// After a resize the stored percentages stay the same, but the pixel box must be
        /// recomputed against the new rendered size.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            RefreshMargin();
        }

        private void image_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            RefreshMargin();
        }

        private void image_MouseLeave(object sender, MouseEventArgs e)
        {
            // Clears the coordinate readout once the pointer leaves the image.
            positioString.Text = string.Empty;
        }

    }
}
