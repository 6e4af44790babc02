/*
 * Builds in code the item templates that turn model and view-model objects into controls for the
 * window's lists. Simple items become a TextBlock bound to one property through
 * CreateBoundTextBlock. Recent-file and tour items become StudioBtn buttons whose Click goes to
 * this window's handlers and whose Tag is bound to the item's FullPath or Id, so that value reaches
 * the handler. The static templates are built once and shared. The instance ones capture this
 * window's handlers.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using StudioMaster.App.ViewModels;
using StudioMaster.Core.Localization;
using StudioMaster.Core.Models;
using StudioMaster.Core.Presets;

namespace StudioMaster.App.Views;

public partial class MainWindow : Window
{
    private static IDataTemplate LanguageItemTemplate { get; } =
        new FuncDataTemplate<LanguageDescriptor>((_, _) => CreateBoundTextBlock("NativeName"));

    /// <summary>
    /// Each read builds a new template, because the lambda subscribes this instance's
    /// OnRecentFileClick.
    /// </summary>
    private IDataTemplate RecentFileItemTemplate => new FuncDataTemplate<RecentFileItem>((_, _) =>
    {
        var label = new TextBlock
        {
            FontSize = 10.5,
            TextTrimming = TextTrimming.CharacterEllipsis
        };
        label.Bind(TextBlock.TextProperty, new Binding("FileName"));

        var button = new Button
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Left,
            Padding = new Thickness(7, 3, 7, 3),
            Margin = new Thickness(0, 0, 0, 3),
            Content = label
        };
        button.Classes.Add("StudioBtn");
        button.Click += OnRecentFileClick;
        // Tag and tooltip both carry the FullPath, while the label shows only FileName,
        // trimmed with an ellipsis in a narrow panel.
        button.Bind(Control.TagProperty, new Binding("FullPath"));
        button.Bind(ToolTip.TipProperty, new Binding("FullPath"));
        return button;
    });

    private static IDataTemplate AudioOutputDeviceTemplate { get; } =
        new FuncDataTemplate<AudioOutputDevice>((_, _) =>
        {
            // Device names can be long, so trimming is added after the shared helper creates the
            // block.
            var text = CreateBoundTextBlock("Name");
            text.TextTrimming = TextTrimming.CharacterEllipsis;
            return text;
        });

    /// <summary>
    /// This is also rebuilt on every read, for the same reason. The Tag carries the tour's Id to
    /// OnTourMenuItemClick.
    /// </summary>
    private IDataTemplate TourMenuItemTemplate => new FuncDataTemplate<TourMenuItemViewModel>((_, _) =>
    {
        var title = new TextBlock
        {
            FontSize = 12,
            FontWeight = FontWeight.SemiBold,
            Foreground = Brush.Parse("#F8FAFC")
        };
        title.Bind(TextBlock.TextProperty, new Binding("Title"));
        Grid.SetColumn(title, 0);

        var badge = new TextBlock
        {
            FontSize = 10,
            FontWeight = FontWeight.SemiBold,
            Foreground = Brush.Parse("#10B981"),
            VerticalAlignment = VerticalAlignment.Center
        };
        badge.Bind(TextBlock.TextProperty, new Binding("Badge"));
        Grid.SetColumn(badge, 1);

        // "*,Auto" gives the title the remaining width and keeps the badge at its natural width on
        // the right.
        var header = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            ColumnSpacing = 8
        };
        header.Children.Add(title);
        header.Children.Add(badge);

        var description = new TextBlock
        {
            FontSize = 10.5,
            Foreground = Brush.Parse("#94A3B8"),
            TextWrapping = TextWrapping.Wrap
        };
        description.Bind(TextBlock.TextProperty, new Binding("Description"));

        var content = new StackPanel { Spacing = 2 };
        content.Children.Add(header);
        content.Children.Add(description);

        var button = new Button
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            Padding = new Thickness(9, 7, 9, 7),
            Margin = new Thickness(0, 0, 0, 5),
            Content = content
        };
        button.Classes.Add("StudioBtn");
        button.Click += OnTourMenuItemClick;
        button.Bind(Control.TagProperty, new Binding("Id"));
        return button;
    });

    private static IDataTemplate GenreProfileTemplate { get; } =
        new FuncDataTemplate<GenreProfile>((_, _) => CreateBoundTextBlock("Name"));

    private static IDataTemplate PlatformPresetTemplate { get; } =
        new FuncDataTemplate<PlatformPreset>((_, _) => CreateBoundTextBlock("Name"));

    private static IDataTemplate CharacterProfileTemplate { get; } =
        new FuncDataTemplate<CharacterProfile>((_, _) => CreateBoundTextBlock("Name"));

    /// <summary>
    /// Each use builds a fresh UniformGrid. Eight columns means ten items fill one row of eight and
    /// a second row of two.
    /// </summary>
    private static ITemplate<Panel?> EightColumnItemsPanel { get; } =
        new FuncTemplate<Panel?>(() => new UniformGrid { Columns = 8 });

    /// <summary>
    /// The path is resolved against the generated control's DataContext, which is the list item
    /// itself.
    /// </summary>
    private static TextBlock CreateBoundTextBlock(string path)
    {
        var text = new TextBlock();
        text.Bind(TextBlock.TextProperty, new Binding(path));
        return text;
    }
}
