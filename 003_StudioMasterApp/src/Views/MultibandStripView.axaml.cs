using Avalonia.Controls;

namespace StudioMaster.App.Views;

/// <summary>
/// Самостоятельный standalone multiband processor.
/// Это горизонтальный модуль для отдельного окна.
/// </summary>
public partial class MainWindow : Window
{
}
