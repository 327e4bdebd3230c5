/*
 * Builds in code the visual tree for one device row: a divider line, a clickable row button, and a
 * collapsible details panel below it. Every displayed value is bound by name to the row's data
 * context, and brushes, geometries and the icon converter are looked up by key through the
 * supplied service provider. BuildComponentRow therefore needs a provider that can reach those
 * resources. IsExpanded drives both the chevron's "open" class and the details panel's visibility,
 * so the two always change together when ToggleCommand flips it.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using System;

namespace BrileBex.Views;

public partial class MainWindow : Window
{
    private static partial class ListTemplates
    {
        /// <summary>
        /// Resolves a keyed resource through StaticResourceExtension. The "as T" cast yields null
        /// instead of throwing when the found value is of another type.
        /// </summary>
        private static T? StaticResource<T>(IServiceProvider serviceProvider, string key) where T : class
            => new StaticResourceExtension(key).ProvideValue(serviceProvider) as T;

        /// <summary>
        /// Each call creates a new, unshared tree, so every row gets its own controls and bindings.
        /// </summary>
        public static Control BuildComponentRow(IServiceProvider serviceProvider)
        {
            var divider = new Border
            {
                Height = 1,
                Background = StaticResource<IBrush>(serviceProvider, "BorderBrush")
            };

            // The Icon value goes through the IconKey converter before reaching PathIcon.Data, so
            // the converter must return something that property accepts.
            var iconBadge = new Border
            {
                Classes = { "iconBadge", "sm" },
                VerticalAlignment = VerticalAlignment.Center,
                Child = new PathIcon
                {
                    [!PathIcon.DataProperty] = new Binding("Icon")
                    {
                        Converter = StaticResource<IValueConverter>(serviceProvider, "IconKey")
                    }
                }
            };

            // Sits in the star column of nameCell, so it gets whatever width the Auto-sized badge
            // leaves. The subtitle is cut with an ellipsis when it doesn't fit.
            var titles = new StackPanel
            {
                [Grid.ColumnProperty] = 1,
                Margin = new Thickness(12, 0, 0, 0),
                VerticalAlignment = VerticalAlignment.Center,
                Spacing = 1,
                Children =
                {
                    new TextBlock
                    {
                        [!TextBlock.TextProperty] = new Binding("Name"),
                        FontSize = 14,
                        FontWeight = FontWeight.SemiBold
                    },
                    new TextBlock
                    {
                        [!TextBlock.TextProperty] = new Binding("Subtitle"),
                        Classes = { "muted", "latin" },
                        FontSize = 11,
                        HorizontalAlignment = HorizontalAlignment.Left,
                        TextTrimming = TextTrimming.CharacterEllipsis
                    }
                }
            };

            // Takes the 2* column of the summary grid. For example, with 728 px of width, 28 go to
            // the chevron and the other 700 split into 7 shares: 200 for this cell and 100 for
            // each metric.
            var nameCell = new Grid
            {
                [Grid.ColumnProperty] = 0,
                ColumnDefinitions = new ColumnDefinitions("Auto,*"),
                Margin = new Thickness(0, 0, 16, 0),
                Children = { iconBadge, titles }
            };

            // Goes in column 6, the fixed 28 px column at the far right.
            var chevron = new PathIcon
            {
                [Grid.ColumnProperty] = 6,
                Classes = { "chevron" }
            };
            chevron.BindClass("open", new Binding("IsExpanded"), null!);
            // Hiding the chevron doesn't remove its 28 px column, so metric columns line up across
            // expandable and non-expandable rows.
            chevron[!Visual.IsVisibleProperty] = new Binding("IsExpandable");
            chevron.Data = StaticResource<Geometry>(serviceProvider, "IconChevronDown");
            chevron.HorizontalAlignment = HorizontalAlignment.Center;
            chevron.VerticalAlignment = VerticalAlignment.Center;

            var summary = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("2*,*,*,*,*,*,28"),
                Children =
                {
                    nameCell,
                    new ContentControl
                    {
                        [Grid.ColumnProperty] = 1,
                        [!ContentControl.ContentProperty] = new Binding("Metric1")
                    },
                    new ContentControl
                    {
                        [Grid.ColumnProperty] = 2,
                        [!ContentControl.ContentProperty] = new Binding("Metric2")
                    },
                    new ContentControl
                    {
                        [Grid.ColumnProperty] = 3,
                        [!ContentControl.ContentProperty] = new Binding("Metric3")
                    },
                    new ContentControl
                    {
                        [Grid.ColumnProperty] = 4,
                        [!ContentControl.ContentProperty] = new Binding("Metric4")
                    },
                    new ContentControl
                    {
                        [Grid.ColumnProperty] = 5,
                        [!ContentControl.ContentProperty] = new Binding("Metric5")
                    },
                    chevron
                }
            };

            // Shown only while HasWarning is true; when hidden it takes no space in the row's
            // StackPanel.
            var warning = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*"),
                [!Visual.IsVisibleProperty] = new Binding("HasWarning"),
                Margin = new Thickness(46, 0, 0, 0),
                Children =
                {
                    new PathIcon
                    {
                        // The icon is top-aligned with a 3 px top margin, so it stays beside the
                        // first line when the warning text wraps.
                        Data = StaticResource<Geometry>(serviceProvider, "IconWarning"),
                        Foreground = StaticResource<IBrush>(serviceProvider, "WarmBrush"),
                        Width = 12,
                        Height = 12,
                        VerticalAlignment = VerticalAlignment.Top,
                        Margin = new Thickness(0, 3, 0, 0)
                    },
                    new TextBlock
                    {
                        [Grid.ColumnProperty] = 1,
                        [!TextBlock.TextProperty] = new Binding("WarningText"),
                        TextWrapping = TextWrapping.Wrap,
                        FontSize = 12,
                        Foreground = StaticResource<IBrush>(serviceProvider, "WarmBrush"),
                        Margin = new Thickness(6, 0, 0, 0)
                    }
                }
            };

            // Command is bound no matter what IsExpandable is. Only the "clickable" class follows
            // IsExpandable, so what a click does on a non-expandable row depends on the bound
            // ToggleCommand.
            var row = new Button
            {
                Classes = { "row" }
            };
            row.BindClass("clickable", new Binding("IsExpandable"), null!);
            row[!Button.CommandProperty] = new Binding("ToggleCommand");
            // The warning is inside the button's content, so clicking it also runs ToggleCommand.
            row.Content = new StackPanel
            {
                Spacing = 8,
                Children = { summary, warning }
            };

            // Visible only while IsExpanded is true. Its background is a fixed color value, not a
            // keyed resource, so theme changes to resources won't affect it.
            var details = new Border
            {
                [!Visual.IsVisibleProperty] = new Binding("IsExpanded"),
                Background = new ImmutableSolidColorBrush(0xFF17181Cu),
                CornerRadius = new CornerRadius(10),
                Margin = new Thickness(18, 0, 18, 14),
                Padding = new Thickness(16, 12, 16, 4),
                Child = new ItemsControl
                {
                    [!ItemsControl.ItemsSourceProperty] = new Binding("Details"),
                    ItemsPanel = new FuncTemplate<Panel?>(BuildDetailsPanel),
                    ItemTemplate = new FuncDataTemplate<object>((_, _) => BuildSensorSections())
                }
            };

            // Child order sets the vertical stacking: divider on top, then the row, then the
            // details panel directly beneath it.
            return new StackPanel
            {
                Children = { divider, row, details }
            };
        }
    }
}
