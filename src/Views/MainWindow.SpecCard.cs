/*
 * Builds the spec cards of the main window in code as three nested templates; ListTemplates'
 * BuildSpecColumn hands them to the specs page. A card binds an icon, title, subtitle and item list, each
 * item binds an optional header and a list of rows, and each row binds a label and a value. Every binding resolves
 * against the data item that the enclosing ItemsControl hands to the template, so the bound
 * property names must exist on those objects.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using BrileBex.ViewModels;
using System;
using Avalonia.Media;

namespace BrileBex.Views;

public partial class MainWindow : Window
{
    private static Control BuildSpecCard()
    {
        var card = new Border { Margin = new Thickness(0, 0, 0, 12) };
        card.Classes.Add("card");

        var content = new StackPanel { Spacing = 12 };
        card.Child = content;

        var header = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 12 };
        content.Children.Add(header);

        var badge = new Border();
        badge.Classes.Add("iconBadge");
        var icon = new PathIcon();
        // If IconKey is missing or is not a converter, the cast yields null and Icon is bound
        // without conversion.
        icon.Bind(PathIcon.DataProperty, new Binding("Icon")
        {
            Converter = Application.Current!.FindResource("IconKey") as IValueConverter
        });
        badge.Child = icon;
        header.Children.Add(badge);

        var titles = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        header.Children.Add(titles);

        var title = new TextBlock();
        title.Classes.Add("h2");
        title.Bind(TextBlock.TextProperty, new Binding("Title"));
        titles.Children.Add(title);

        var subtitle = new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis };
        subtitle.Classes.Add("muted");
        subtitle.Classes.Add("small");
        subtitle.Bind(TextBlock.TextProperty, new Binding("Summary"));
        titles.Children.Add(subtitle);

        var items = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<SpecItem>((_, _) => BuildSpecItem())
        };
        items.Bind(ItemsControl.ItemsSourceProperty, new Binding("Items"));
        content.Children.Add(items);

        return card;
    }

    private static Control BuildSpecItem()
    {
        var panel = new StackPanel { Spacing = 2, Margin = new Thickness(0, 2, 0, 8) };

        var header = new TextBlock
        {
            FontWeight = FontWeight.Bold,
            Foreground = Application.Current!.FindResource("PrimaryBrush") as IBrush,
            Margin = new Thickness(0, 0, 0, 4),
            TextWrapping = TextWrapping.Wrap
        };
        header.Bind(TextBlock.TextProperty, new Binding("Header"));
        // Items without a header hide this block, so it takes no space.
        header.Bind(Visual.IsVisibleProperty, new Binding("HasHeader"));
        panel.Children.Add(header);

        var rows = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<SpecRow>((_, _) => BuildSpecRow())
        };
        rows.Bind(ItemsControl.ItemsSourceProperty, new Binding("Rows"));
        panel.Children.Add(rows);

        return panel;
    }

    private static Control BuildSpecRow()
    {
        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("130,*"),
            MinHeight = 26
        };

        var label = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            FontSize = 13
        };
        Grid.SetColumn(label, 0);
        label.Bind(TextBlock.TextProperty, new Binding("Label"));
        label.Classes.Add("muted");
        grid.Children.Add(label);

        // Selectable so the user can copy a value.
        var value = new SelectableTextBlock
        {
            TextWrapping = TextWrapping.Wrap,
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Center,
            FontSize = 13
        };
        Grid.SetColumn(value, 1);
        value.Bind(TextBlock.TextProperty, new Binding("Value"));
        // Adds the latin style class while IsLatin is true and removes it when false.
        value.BindClass("latin", new Binding("IsLatin"), null);
        grid.Children.Add(value);

        return grid;
    }
}
