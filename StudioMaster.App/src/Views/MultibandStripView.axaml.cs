using Avalonia.Controls;

namespace StudioMaster.App.Views;

/// <summary>
/// Полосы multiband-компрессора консоли.
/// Это горизонтальный модуль секции multiband в стойке.
/// </summary>
public partial class MultibandStripView : UserControl
{
    public MultibandStripView()
    {
        InitializeComponent();
    }
}
