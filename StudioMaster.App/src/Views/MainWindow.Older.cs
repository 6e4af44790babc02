using Avalonia.Interactivity;
using StudioMaster.App.ViewModels;

namespace StudioMaster.App.Views;

public partial class MainWindow : Avalonia.Controls.Window
{
    public MainWindow()
    {
        InitializeComponent();

#if DEBUG
        AttachDevTools();
#endif

        Opened += async (_, _) =>
        {
            if (DataContext is MainWindowViewModel vm)
                await vm.InitializeAsync();
        };
    }
}
