/*
 * Builds one test row of the certificate as a control tree that binds to the row's data context.
 * The tree is a bordered vertical stack: first a three-column header grid, then a list of detail
 * entries. BuildTestRow puts the title, subtitle and duration texts in the header, plus a status
 * group whose two icons and label all follow the ResultOk value. It then takes the details' items
 * panel and per-entry template from BuildDetailsPanel and BuildDetail.
 */
using System;
using BrileBex.ViewModels;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace BrileBex.Views {

    public partial class CertificateView : UserControl {

        private static class TestRowTemplate
        {
            public static Control BuildTestRow()
            {
                var row = new Border();
                row.Classes.Add("testRow");
                row.Padding = new Thickness(16.0, 8.0, 16.0, 8.0);

                var content = new StackPanel();
                row.Child = content;
                content.Spacing = 3.0;

                var header = new Grid();
                content.Children.Add(header);
                var columns = new ColumnDefinitions();
                // The Auto, Star, Auto columns let the title and the status group keep their
                // natural width, while the info group takes whatever width is left between
                // them.
                columns.Capacity = 3;
                columns.Add(new ColumnDefinition(0.0, GridUnitType.Auto));
                columns.Add(new ColumnDefinition(1.0, GridUnitType.Star));
                columns.Add(new ColumnDefinition(0.0, GridUnitType.Auto));
                header.ColumnDefinitions = columns;

                var title = new TextBlock();
                header.Children.Add(title);
                title.Bind(TextBlock.TextProperty, new Binding("Title"));
                title.FontSize = 13.0;
                title.FontWeight = FontWeight.Bold;
                title.VerticalAlignment = VerticalAlignment.Center;

                var info = new StackPanel();
                header.Children.Add(info);
                // Column 1 is the star column. The title gets no column setting, so it stays in
                // column 0.
                Grid.SetColumn(info, 1);
                info.Orientation = Orientation.Horizontal;
                info.Spacing = 6.0;
                info.Margin = new Thickness(12.0, 0.0, 0.0, 0.0);
                info.VerticalAlignment = VerticalAlignment.Center;

                var subtitle = new TextBlock();
                info.Children.Add(subtitle);
                subtitle.Bind(TextBlock.TextProperty, new Binding("Subtitle"));
                subtitle.FontSize = 12.0;
                subtitle.Foreground = Argb(0xFF6B7280);

                var separator = new TextBlock();
                info.Children.Add(separator);
                separator.Text = "·";
                separator.Foreground = Argb(0xFF9CA3AF);

                var duration = new TextBlock();
                info.Children.Add(duration);
                duration.Bind(TextBlock.TextProperty, new Binding("Duration"));
                duration.FontSize = 12.0;
                duration.Foreground = Argb(0xFF374151);

                var status = new StackPanel();
                header.Children.Add(status);
                Grid.SetColumn(status, 2);
                status.Orientation = Orientation.Horizontal;
                status.Spacing = 5.0;
                status.VerticalAlignment = VerticalAlignment.Center;

                var checkIcon = new PathIcon();
                status.Children.Add(checkIcon);
                // The icon geometry comes from the "IconCheck" resource as an observable, so the
                // icon follows that resource wherever the control can resolve it.
                checkIcon.Bind(PathIcon.DataProperty, checkIcon.GetResourceObservable("IconCheck"));
                checkIcon.Width = 13.0;
                checkIcon.Height = 13.0;
                checkIcon.Foreground = Argb(0xFF0E9F6E);
                checkIcon.FlowDirection = FlowDirection.LeftToRight;
                // The check icon is visible only while ResultOk is true. The close icon below binds
                // "!ResultOk", so when ResultOk is a boolean exactly one of the two icons shows.
                checkIcon.Bind(Visual.IsVisibleProperty, new Binding("ResultOk"));

                var closeIcon = new PathIcon();
                status.Children.Add(closeIcon);
                closeIcon.Bind(PathIcon.DataProperty, closeIcon.GetResourceObservable("IconClose"));
                closeIcon.Width = 12.0;
                closeIcon.Height = 12.0;
                closeIcon.Foreground = Argb(0xFFDC2626);
                closeIcon.Bind(Visual.IsVisibleProperty, new Binding("!ResultOk"));

                var result = new TextBlock();
                status.Children.Add(result);
                result.Bind(TextBlock.TextProperty, new Binding("Result"));
                result.FontSize = 12.5;
                result.FontWeight = FontWeight.Bold;
                result.Classes.Add("result");
                // "result" is always set and "ok" is added only while ResultOk is true, so styles
                // can give a matching and a failing status line different looks.
                result.BindClass("ok", new Binding("ResultOk"), null);

                var details = new ItemsControl();
                content.Children.Add(details);
                details.Bind(ItemsControl.ItemsSourceProperty, new Binding("Details"));
                // Each call of this template creates a new WrapPanel through BuildDetailsPanel, so
                // detail entries flow onto a new line when the row runs out of width.
                details.ItemsPanel = new FuncTemplate<Panel?>(BuildDetailsPanel);
                // Entries are typed as LabeledValue. The template ignores its value and scope
                // arguments and always builds the entry control with BuildDetail, so each entry
                // gets its data from the data context the ItemsControl gives it.
                details.ItemTemplate = new FuncDataTemplate<LabeledValue>((_, _) => BuildDetail());

                return row;
            }

            public static Panel BuildDetailsPanel()
            {
                // Returns a fresh panel on every call, since one panel instance cannot be the
                // items host of more than one ItemsControl.
                return new WrapPanel();
            }

            public static Control BuildDetail()
            {
                // One label/value pair per detail entry, laid out by the inline field template.
                return InlineFieldTemplate.Build(null)!;
            }
        }

        private static Control BuildTestRowTemplate() => TestRowTemplate.BuildTestRow();
    }
}
