/*
 * Creates the reading card view by loading its compiled markup.
 */
using Avalonia.Controls;

namespace BrileBex.Views;

public partial class CertificateView : UserControl
{
    public CertificateView()
    {
        InitializeComponent();
    }
}
