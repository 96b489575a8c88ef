// Stand-in for the WPFToolkit assembly, which the package registry does not serve: only the
// DataGrid that App.xaml styles through the toolkit's XML namespace and App.xaml.cs handles,
// built on WPF's own DataGrid.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/wpf/2008/toolkit", "Microsoft.Windows.Controls")]

namespace Microsoft.Windows.Controls
{
    public class DataGrid : System.Windows.Controls.DataGrid
    {
    }
}
