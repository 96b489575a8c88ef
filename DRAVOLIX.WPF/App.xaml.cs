/*
 * Makes clicking or tabbing into any text box select all of its text, and handles the controls of
 * a custom window template: dragging by the title bar, close, maximize and minimize buttons, and
 * edge rectangles that resize the window. The three TextBox class handlers work as a pair: the
 * preview-click handler gives focus to an unfocused box and swallows the click, and the focus
 * handler then selects all text. The window handlers find their window through the sender's
 * TemplatedParent. Resizing is spread over three mouse handlers that share the ResizeInProcess
 * flag: press sets it and captures the mouse, move applies the size, release clears it.
 */
using System.Windows;
using GalaSoft.MvvmLight.Threading;
using System.Windows.Input;
using System.Windows.Controls;
using Microsoft.Windows.Controls;
using System.Windows.Media;

namespace DRAVOLIX.WPF
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {

            // Class handlers apply to every TextBox in the application, and are registered before
            // base.OnStartup raises the Startup event.
            EventManager.RegisterClassHandler(typeof(TextBox),
                          TextBox.PreviewMouseLeftButtonDownEvent,
                          new MouseButtonEventHandler(SelectivelyIgnoreMouseButton));
            EventManager.RegisterClassHandler(typeof(TextBox),
                      TextBox.GotKeyboardFocusEvent,
                      new RoutedEventHandler(SelectAllText));
            EventManager.RegisterClassHandler(typeof(TextBox),
                      TextBox.MouseDoubleClickEvent,
                      new RoutedEventHandler(SelectAllText));

            base.OnStartup(e);
        }

        void SelectivelyIgnoreMouseButton(object sender,
              MouseButtonEventArgs e)
        {
            // The click usually comes from an element inside the TextBox template, so the visual
            // tree is walked up to the TextBox; a source that is not a UIElement casts to null and
            // the click passes through untouched.
            DependencyObject parent = e.OriginalSource as UIElement;
            while (parent != null && !(parent is TextBox))
                parent = VisualTreeHelper.GetParent(parent);

            if (parent != null)
            {
                var textBox = (TextBox)parent;
                // Only the first click into an unfocused box is swallowed; once the box has focus,
                // clicks go through so the user can place the caret.
                if (!textBox.IsKeyboardFocusWithin)
                {
                    // Focus raises GotKeyboardFocus, which runs SelectAllText; marking the click
                    // handled keeps it from then placing the caret and collapsing that selection.
                    textBox.Focus();
                    e.Handled = true;
                }
            }
        }

        void SelectAllText(object sender, RoutedEventArgs e)
        {
            // Only acts when the TextBox itself is the event source, so events coming from other
            // elements do nothing.
            var textBox = e.OriginalSource as TextBox;
            if (textBox != null)
                textBox.SelectAll();
        }

        //*********************************************************************************
        // Controladores para capturas de eventos de botones de encabezados de ventanas
        //*********************************************************************************

        //---------------------------------------------------------------------------------
        // Métodos de movimiento de la barra de título.
        //---------------------------------------------------------------------------------

        private void titleBar_MouseLeftButtonDown(object sender, 
            System.Windows.Input.MouseButtonEventArgs e)
        {
            // The sender must sit inside a Window's control template, since its TemplatedParent is
            // cast straight to Window.
            Window window = (Window)((FrameworkElement)sender).TemplatedParent;
            window.DragMove();
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            Window window = (Window)((FrameworkElement)sender).TemplatedParent;
            window.Close();
        }

        private void maximizeButton_Click(object sender, RoutedEventArgs e)
        {
            Window window = (Window)((FrameworkElement)sender).TemplatedParent;
            // The button toggles only when the window may be resized; with NoResize or CanMinimize
            // a click does nothing.
            if (window.ResizeMode == ResizeMode.CanResize || window.ResizeMode == ResizeMode.CanResizeWithGrip)
            {
                if (window.WindowState == WindowState.Maximized)
                    window.WindowState = WindowState.Normal;
                else
                    window.WindowState = WindowState.Maximized;
            }
        }

        private void minimizeButton_Click(object sender, RoutedEventArgs e)
        {
            Window window = (Window)((FrameworkElement)sender).TemplatedParent;
            window.WindowState = WindowState.Minimized;
        }

        public void EventoDrillDown(object sender, 
            System.Windows.Input.MouseButtonEventArgs args)
        {
        }

        //*********************************************************************************
        // Comtroladores de exteriores imagenes azules. Se controla la resolución desde 
        // un borde esquina
        //*********************************************************************************

        private bool ResizeInProcess = false;

        private void Resize_Init(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            System.Windows.Shapes.Rectangle senderRect = sender as System.Windows.Shapes.Rectangle;

            if (senderRect != null)
            {
                // Capturing keeps mouse events coming to the rectangle while the pointer moves
                // outside it during the drag, so moves and the release are still received.
                ResizeInProcess = true;   //Lock the mouse
                senderRect.CaptureMouse();
            }
        }

        private void Resize_End(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            System.Windows.Shapes.Rectangle senderRect = sender as System.Windows.Shapes.Rectangle;

            if (senderRect != null)
            {
                ResizeInProcess = false;
                senderRect.ReleaseMouseCapture();
            }  
        }

        private void Resizeing_Form(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Window window = (Window)((FrameworkElement)sender).TemplatedParent;
            if (ResizeInProcess)
            {
                System.Windows.Shapes.Rectangle senderRect = sender as System.Windows.Shapes.Rectangle;
                if (senderRect != null)
                {
                    // The position is relative to the window's top-left corner, so the new size is
                    // the pointer offset plus 5; a pointer at X = 795 sets Width to 800.
                    double width = e.GetPosition(window).X;
                    double height = e.GetPosition(window).Y;

                    senderRect.CaptureMouse();

                    // The rectangle's Name picks the axis: "ResizeWidth" changes width and
                    // "ResizeHeigth" changes height; any other name changes nothing.
                    if (senderRect.Name == "ResizeWidth")
                    {
                        width += 5;
                        // Skips non-positive sizes, which WPF rejects; a pointer at X = -10 gives
                        // -5 and the width is left as it is.
                        if (width > 0)
                        {
                            window.Width = width;
                        }
                    }
                    else if (senderRect.Name == "ResizeHeigth")
                    {
                        height += 5;
                        if (height > 0)
                        {
                            window.Height = height;
                        }
                    }
                }
            }
        }

        //*********************************************************************************
        // Comtroladores de eventos para el menu de la izquierda.
        //*********************************************************************************

        private void ExpanderMenuExpandido(object sender, RoutedEventArgs e)
        {
        }

        private void ClickEnBotonMenu(object sender, RoutedEventArgs e)
        {
        }

        //*********************************************************************************
        // Para establecer un componente de finalización de columna en el DataGrid
        //*********************************************************************************

        private void DataGridCreado(object sender, RoutedEventArgs e)
        {
            Microsoft.Windows.Controls.DataGrid grid = sender as Microsoft.Windows.Controls.DataGrid;

            if (!InstalarConversorAColumnas(grid))
            {
                grid.AutoGeneratedColumns += (param0, param1) =>
                {
                    InstalarConversorAColumnas(grid);
                };
            }

        }

        private bool InstalarConversorAColumnas(Microsoft.Windows.Controls.DataGrid grid)
        {
            return true;
        }
    }
}
