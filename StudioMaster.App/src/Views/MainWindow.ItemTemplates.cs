/*
 * Builds, in code, the visual trees the main window's list items use to show their data. Each
 * builder returns a new control whose bindings read from the item set as its data context. The
 * five builders cover detail lines, amber warning notes, bullet hints, rack preset names and
 * quality-check cards. They share one brush helper and keep no state, so every call yields a
 * separate tree.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Media;

namespace StudioMaster.App.Views;

public partial class MainWindow : Window
{
    private static class ItemTemplates
    {
        /// <summary>
        /// Takes a packed ARGB value with alpha in the top byte, so the 0xFF… colours used here are
        /// fully opaque. It makes a new brush on every call and caches nothing.
        /// </summary>
        private static IBrush SolidBrush(uint argb) => new SolidColorBrush(Color.FromUInt32(argb));

        public static Control BuildDetailLine()
        {
            var text = new TextBlock();
            // An empty Binding binds to the data context itself, so the item must be a string or
            // something whose ToString gives the line to show.
            text.Bind(TextBlock.TextProperty, new Binding());
            text.FontSize = 10;
            text.Foreground = SolidBrush(0xFFCBD5E1);
            text.TextWrapping = TextWrapping.Wrap;
            text.Margin = new Thickness(0, 1, 0, 0);
            return text;
        }

        public static Control BuildWarningNote()
        {
            var border = new Border
            {
                Background = SolidBrush(0xFF2B1F0F),
                BorderBrush = SolidBrush(0xFFF59E0B),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(5),
                Padding = new Thickness(6, 3, 6, 3),
                Margin = new Thickness(0, 0, 0, 3)
            };

            var text = new TextBlock();
            border.Child = text;
            // Same self-binding as the detail line; the border only frames the wrapped text in
            // amber.
            text.Bind(TextBlock.TextProperty, new Binding());
            text.FontSize = 10;
            text.Foreground = SolidBrush(0xFFFCD34D);
            text.TextWrapping = TextWrapping.Wrap;
            return border;
        }

        public static Control BuildBulletLine()
        {
            var text = new TextBlock();
            // StringFormat puts a bullet before the item's text, so "Check levels" shows as "•
            // Check levels".
            text.Bind(TextBlock.TextProperty, new Binding { StringFormat = "• {0}" });
            text.FontSize = 10;
            text.Foreground = SolidBrush(0xFFCBD5E1);
            text.TextWrapping = TextWrapping.Wrap;
            text.Margin = new Thickness(0, 0, 0, 2);
            return text;
        }

        public static Control BuildRackPresetName()
        {
            var text = new TextBlock();
            // Reads Name from the item, so each preset object must expose a Name property.
            text.Bind(TextBlock.TextProperty, new Binding("Name"));
            return text;
        }

        public static Control BuildQcCheckCard()
        {
            var card = new Border
            {
                Background = SolidBrush(0xFF0E131D),
                BorderBrush = SolidBrush(0xFF212B3D),
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(8, 4, 8, 4),
                Margin = new Thickness(0, 0, 0, 4)
            };

            var stack = new StackPanel { Spacing = 1 };
            card.Child = stack;

            // The star column gives the title all the width left over, and the Auto column keeps
            // the badge only as wide as its text, pinned to the right.
            var header = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
            stack.Children.Add(header);

            var title = new TextBlock();
            header.Children.Add(title);
            Grid.SetColumn(title, 0);
            title.Bind(TextBlock.TextProperty, new Binding("Platform"));
            title.FontWeight = FontWeight.SemiBold;
            title.FontSize = 11.5;
            title.Foreground = SolidBrush(0xFFF8FAFC);

            var badge = new Border();
            header.Children.Add(badge);
            Grid.SetColumn(badge, 1);
            // The badge colour comes from the item's BadgeBrush, so the item decides the status
            // colour. The badge text is drawn dark so it reads against that colour.
            badge.Bind(Border.BackgroundProperty, new Binding("BadgeBrush"));
            badge.CornerRadius = new CornerRadius(4);
            badge.Padding = new Thickness(6, 1, 6, 1);

            var badgeText = new TextBlock();
            badge.Child = badgeText;
            badgeText.Bind(TextBlock.TextProperty, new Binding("BadgeText"));
            badgeText.FontSize = 9.5;
            badgeText.FontWeight = FontWeight.Bold;
            badgeText.Foreground = SolidBrush(0xFF071019);

            var message = new TextBlock();
            stack.Children.Add(message);
            message.Bind(TextBlock.TextProperty, new Binding("Summary"));
            message.FontSize = 10.5;
            message.Foreground = SolidBrush(0xFFCBD5E1);

            // Only the detail wraps; the platform and summary stay on one line each.
            var advice = new TextBlock();
            stack.Children.Add(advice);
            advice.Bind(TextBlock.TextProperty, new Binding("Detail"));
            advice.FontSize = 9.5;
            advice.Foreground = SolidBrush(0xFF64748B);
            advice.TextWrapping = TextWrapping.Wrap;

            return card;
        }
    }
}
