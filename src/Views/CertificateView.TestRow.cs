/*
 * Builds one certificate-check row as a control tree that binds to the row's data context. The
 * tree is a bordered vertical stack: first a three-column header grid, then a list of chain
 * entries. Build_2 puts the title, expiry and fingerprint texts in the header, plus a status group
 * whose two icons and label all follow the ResultOk value. It then passes the chain's items panel
 * and per-entry template to Build_3 and Build_4 through lambdas that capture the same service
 * provider.
 */
using System;
using BrileBex.ViewModels;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;

namespace BrileBex.Views {

    public partial class CertificateView : UserControl {

        private partial class XamlClosure_2
        {
            public static object Build_2(IServiceProvider serviceProvider)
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
                // natural width, while the details group takes whatever width is left between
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

                var details = new StackPanel();
                header.Children.Add(details);
                // Column 1 is the star column. The title gets no column setting, so it stays in
                // column 0.
                Grid.SetColumn(details, 1);
                details.Orientation = Orientation.Horizontal;
                details.Spacing = 6.0;
                details.Margin = new Thickness(12.0, 0.0, 0.0, 0.0);
                details.VerticalAlignment = VerticalAlignment.Center;

                var expires = new TextBlock();
                details.Children.Add(expires);
                expires.Bind(TextBlock.TextProperty, new Binding("Subtitle"));
                expires.FontSize = 12.0;
                expires.Foreground = new ImmutableSolidColorBrush(4285231744);

                var separator = new TextBlock();
                details.Children.Add(separator);
                separator.Text = "·";
                separator.Foreground = new ImmutableSolidColorBrush(4288455599);

                var fingerprint = new TextBlock();
                details.Children.Add(fingerprint);
                fingerprint.Bind(TextBlock.TextProperty, new Binding("Duration"));
                fingerprint.FontSize = 12.0;
                fingerprint.Foreground = new ImmutableSolidColorBrush(4281811281);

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
                checkIcon.Foreground = new ImmutableSolidColorBrush(4279148398);
                checkIcon.FlowDirection = FlowDirection.LeftToRight;
                // The check icon is visible only while ResultOk is true. The close icon below binds
                // "!ResultOk", so when ResultOk is a boolean exactly one of the two icons shows.
                checkIcon.Bind(Visual.IsVisibleProperty, new Binding("ResultOk"));

                var closeIcon = new PathIcon();
                status.Children.Add(closeIcon);
                closeIcon.Bind(PathIcon.DataProperty, closeIcon.GetResourceObservable("IconClose"));
                closeIcon.Width = 12.0;
                closeIcon.Height = 12.0;
                closeIcon.Foreground = new ImmutableSolidColorBrush(4292617766);
                closeIcon.Bind(Visual.IsVisibleProperty, new Binding("!ResultOk"));

                var chainStatus = new TextBlock();
                status.Children.Add(chainStatus);
                chainStatus.Bind(TextBlock.TextProperty, new Binding("Result"));
                chainStatus.FontSize = 12.5;
                chainStatus.FontWeight = FontWeight.Bold;
                chainStatus.Classes.Add("result");
                // "result" is always set and "ok" is added only while ResultOk is true, so styles
                // can give a matching and a failing status line different looks.
                chainStatus.BindClass("ok", new Binding("ResultOk"), null);

                var chain = new ItemsControl();
                content.Children.Add(chain);
                chain.Bind(ItemsControl.ItemsSourceProperty, new Binding("Details"));
                // Each call of this template creates a new WrapPanel through Build_3, so chain
                // entries flow onto a new line when the row runs out of width.
                chain.ItemsPanel = new FuncTemplate<Panel?>(() => (Panel)Build_3(serviceProvider));
                // Entries are typed as LabeledValue. The template ignores its value and scope
                // arguments and always builds the entry control with Build_4, so each entry gets
                // its data from the data context the ItemsControl gives it.
                chain.ItemTemplate = new FuncDataTemplate<LabeledValue>((value, scope) => (Control)Build_4(serviceProvider));

                return row;
            }

            public static object Build_3(IServiceProvider serviceProvider)
            {
                // Returns a fresh panel on every call, since one panel instance cannot be the
                // items host of more than one ItemsControl.
                return new WrapPanel();
            }

            public static object Build_4(IServiceProvider serviceProvider)
            {
                // One label/value pair per chain entry, laid out by the inline field template.
                return InlineFieldTemplate.Build(null)!;
            }
        }

        /// <summary>
        /// Build_2 hands its service provider only to the Build_3 and Build_4 lambdas, and both
        /// ignore it, so no provider is needed here.
        /// </summary>
        private static Control BuildTestRowTemplate() => (Control)XamlClosure_2.Build_2(null!);
    }
}
