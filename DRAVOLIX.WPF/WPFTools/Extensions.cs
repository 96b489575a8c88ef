using System.Windows;
using System.Windows.Interop;
using System.Windows.Forms;
using IWin32Window = System.Windows.Forms.IWin32Window;

namespace DRAVOLIX.WPF.WPFTools
{
    public static class Extensions
    {
        /// <summary>
        /// Returns the <see cref="System.Windows.Forms.IWin32Window"/> object from a visual. This is needed for some older WinForms calls.
        /// </summary>
        /// <param name="depObject">The dependency object from where the <see cref="System.Windows.Forms.IWin32Window"/> should be gotten from.</param>
        /// <returns>A <see cref="System.Windows.Forms.IWin32Window"/> implementer.</returns>
        public static IWin32Window GetIWin32Window(this DependencyObject depObject)
        {
            var source = PresentationSource.FromDependencyObject(depObject) as HwndSource; 
            return new OldWindow(source.Handle);
        }

        /// <summary>
        /// This class respects the <see cref="System.Windows.Forms.IWin32Window"/> from WinForms, 
        /// needed for some backwards compatibility with older API's. You'll need to add a reference 
        /// to System.Windows.Forms.dll to use this class.
        /// </summary>
        private class OldWindow : IWin32Window
        {
            private readonly System.IntPtr _handle;

            /// <summary>
            /// Initializes a new instance of the OldWindow class.
            /// </summary>
            /// <param name="handle">The handle represented by this <see cref="System.Windows.Forms.IWin32Window"/> object.</param>
            public OldWindow(System.IntPtr handle)
            {
                _handle = handle;
            }

            #region IWin32Window Members

            /// <summary>
            /// Explicit implementation, so Handle is reachable only through the IWin32Window
            /// interface.
            /// </summary>
            System.IntPtr IWin32Window.Handle
            {
                get { return _handle; }
            }

            #endregion
        }
    }
}
