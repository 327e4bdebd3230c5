/*
 * Builds the window's sensor and specification lists in code, as factory methods that return
 * controls and item templates. BuildSensorSections takes the bound list of sensor sections and
 * renders each one with BuildSensorSection, which shows the section title and renders each of its
 * rows with BuildSensorRow. BuildSpecColumn does the same for specification sections through
 * BuildSpecCard. BuildDetailsPanel and BuildSpecColumnsPanel return one-row uniform grids, so the
 * children placed in them sit side by side. All bindings resolve against each item's data context,
 * so the methods share no state.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using BrileBex.ViewModels;

namespace BrileBex.Views;

public partial class MainWindow : Window
{
    private static partial class ListTemplates
    {
        public static Panel BuildDetailsPanel()
        {
            var panel = new UniformGrid();
            // The row count is set at Template priority, so a local value or style can still
            // override it. With one row, the grid takes one equal-width column per child, so three
            // sections give three columns.
            panel.SetValue(UniformGrid.RowsProperty, 1, BindingPriority.Template);
            return panel;
        }

        public static Control BuildSensorSections()
        {
            var sections = new ItemsControl();
            // An empty Binding uses the whole data context as the items source, so that context
            // must itself be an enumerable of sensor sections.
            sections.Bind(ItemsControl.ItemsSourceProperty, new Binding());
            sections.Margin = new Thickness(0, 0, 24, 0);
            // The template ignores the section argument. The built control receives the item as
            // its data context, which is what the "Title" and "Rows" bindings read from.
            sections.ItemTemplate = new FuncDataTemplate<SensorSectionViewModel>(
                (_, _) => BuildSensorSection());
            return sections;
        }

        public static Control BuildSensorSection()
        {
            var root = new StackPanel
            {
                Margin = new Thickness(0, 0, 0, 12)
            };

            var title = new TextBlock();
            root.Children.Add(title);
            title.Bind(TextBlock.TextProperty, new Binding("Title"));
            title.Classes.Add("muted");
            title.Classes.Add("small");
            title.FontWeight = FontWeight.Bold;
            title.Margin = new Thickness(0, 0, 0, 4);

            var rows = new ItemsControl();
            root.Children.Add(rows);
            rows.Bind(ItemsControl.ItemsSourceProperty, new Binding("Rows"));
            rows.ItemTemplate = new FuncDataTemplate<SensorRowViewModel>(
                (_, _) => BuildSensorRow());

            return root;
        }

        public static Control BuildSensorRow()
        {
            var root = new StackPanel
            {
                Margin = new Thickness(0, 3, 0, 3)
            };

            var grid = new Grid();
            root.Children.Add(grid);
            var columns = new ColumnDefinitions();
            columns.Capacity = 2;
            // The star column takes whatever width is left and the auto column fits the value
            // text, so a long label is trimmed with an ellipsis instead of pushing the value out
            // of view.
            columns.Add(new ColumnDefinition(new GridLength(1, GridUnitType.Star)));
            columns.Add(new ColumnDefinition(new GridLength(0, GridUnitType.Auto)));
            grid.ColumnDefinitions = columns;

            var label = new TextBlock();
            grid.Children.Add(label);
            Grid.SetColumn(label, 0);
            label.Bind(TextBlock.TextProperty, new Binding("Label"));
            label.FontSize = 12;
            label.FlowDirection = FlowDirection.LeftToRight;
            label.HorizontalAlignment = HorizontalAlignment.Left;
            label.TextTrimming = TextTrimming.CharacterEllipsis;
            label.VerticalAlignment = VerticalAlignment.Center;

            var value = new TextBlock();
            grid.Children.Add(value);
            Grid.SetColumn(value, 1);
            value.Bind(TextBlock.TextProperty, new Binding("Value"));
            value.FontSize = 12;
            value.FontWeight = FontWeight.SemiBold;
            value.Margin = new Thickness(12, 0, 0, 0);
            value.VerticalAlignment = VerticalAlignment.Center;
            value.FlowDirection = FlowDirection.LeftToRight;
            value.Classes.Add("status");
            // Each class is switched on or off by its own boolean, while "status" stays on
            // permanently, so styles can combine "status" with the current level.
            value.BindClass("normal", new Binding("IsNormal"), null);
            value.BindClass("warm", new Binding("IsWarm"), null);
            value.BindClass("hot", new Binding("IsHot"), null);

            var bar = new ProgressBar();
            root.Children.Add(bar);
            bar.Classes.Add("thin");
            // The bar is hidden unless HasPercent is true. Because Maximum is 100, Percent is read
            // on a 0 to 100 scale, so a Percent of 45 fills 45% of the bar.
            bar.Bind(Visual.IsVisibleProperty, new Binding("HasPercent"));
            bar.Bind(RangeBase.ValueProperty, new Binding("Percent"));
            bar.Maximum = 100;
            bar.Margin = new Thickness(0, 4, 0, 0);

            return root;
        }

        public static Panel BuildSpecColumnsPanel()
        {
            var panel = new UniformGrid();
            panel.SetValue(UniformGrid.RowsProperty, 1, BindingPriority.Template);
            return panel;
        }

        public static Control BuildSpecColumn()
        {
            var sections = new ItemsControl();
            sections.Bind(ItemsControl.ItemsSourceProperty, new Binding());
            // The specification list binds the same way as the sensor list, but its items are
            // SpecSection and it has equal margins on both sides.
            sections.Margin = new Thickness(6, 0, 6, 0);
            sections.ItemTemplate = new FuncDataTemplate<SpecSection>(
                (_, _) => BuildSpecCard());
            return sections;
        }
    }
}
