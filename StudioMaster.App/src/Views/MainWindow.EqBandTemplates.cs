/*
 * Builds the equalizer band display in code. A shared item template turns each EqBandViewModel
 * into a rounded card with four bound text lines, and a panel template lays those cards out in one
 * four-column row. Both templates are static, so one instance serves every use, while each band
 * still gets its own controls.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Media;
using StudioMaster.App.ViewModels;
using StudioMaster.Core;

namespace StudioMaster.App.Views;

public partial class MainWindow : Window
{
    /// <summary>
    /// The lambda ignores its arguments and builds a fresh Border tree for each band, so all card
    /// text comes from bindings on the item's data context.
    /// </summary>
    private static readonly IDataTemplate EqBandTemplate = new FuncDataTemplate<EqBandViewModel>((band, _) => new Border
    {
        Background = new SolidColorBrush(Color.Parse("#FF161E2E")),
        CornerRadius = new CornerRadius(6),
        Padding = new Thickness(5, 3, 5, 3),
        Margin = new Thickness(1.5),
        Child = new StackPanel
        {
            Spacing = 1,
            Children =
            {
                new TextBlock
                {
                    // The bindings name properties as strings, so renaming Name, FrequencyText,
                    // GainDb or TypeText leaves that line blank. The gain format always shows a
                    // sign: 3 reads "+3.0 dB" and 0 reads "0.0 dB".
                    [!TextBlock.TextProperty] = new Binding("Name"),
                    FontSize = 10,
                    FontWeight = FontWeight.SemiBold,
                    Foreground = new SolidColorBrush(Color.Parse("#FFE2E8F0")),
                    TextTrimming = TextTrimming.CharacterEllipsis
                },
                new TextBlock
                {
                    [!TextBlock.TextProperty] = new Binding("FrequencyText"),
                    FontSize = 9.5,
                    Foreground = new SolidColorBrush(Color.Parse("#FF94A3B8"))
                },
                new TextBlock
                {
                    [!TextBlock.TextProperty] = new Binding("GainDb") { StringFormat = "{0:+0.0;-0.0;0.0} dB" },
                    FontSize = 10.5,
                    Foreground = new SolidColorBrush(Color.Parse("#FF38BDF8")),
                    FontWeight = FontWeight.SemiBold
                },
                new TextBlock
                {
                    [!TextBlock.TextProperty] = new Binding("TypeText"),
                    FontSize = 9,
                    Foreground = new SolidColorBrush(Color.Parse("#FFA78BFA"))
                }
            }
        }
    });

    /// <summary>
    /// Rows of four equal cells, as many as the band count needs, give each band card a quarter of
    /// the width.
    /// </summary>
    private static readonly ITemplate<Panel?> EqBandsPanelTemplate = new FuncTemplate<Panel?>(() => new UniformGrid
    {
        Columns = 4
    });
}
