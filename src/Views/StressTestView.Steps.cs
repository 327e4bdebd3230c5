/*
 * Builds in code the card shown for each stress-test step and the panel that lays the cards out
 * three to a row. Each card is a bordered two-column grid, with a badge on the left and the step's
 * title and description on the right. Everything it shows comes from bindings to the item's
 * Number, Title, Subtitle, IsActive and IsDone, so a card updates whenever those values change.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace BrileBex.Views;

public partial class StressTestView : UserControl
{
    // Item template for one step card in the progress strip.
    private static IDataTemplate CreateStepTemplate() =>
        new FuncDataTemplate<object>((_, _) => BuildStep());

    // Items panel that lays the step cards out in three columns.
    private static ITemplate<Panel?> CreateStepsPanel() =>
        new FuncTemplate<Panel?>(() => new UniformGrid { Columns = 3 });

    private static Control BuildStep()
    {
        var step = new Border();
        step.Classes.Add("step");
        // The active and done classes switch on and off with the item's flags, which lets styles
        // that match them change how the card looks.
        step.BindClass("active", new Binding("IsActive"), null);
        step.BindClass("done", new Binding("IsDone"), null);
        step.Margin = new Thickness(6, 0, 6, 0);

        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*") };
        step.Child = grid;

        var badge = new Border { VerticalAlignment = VerticalAlignment.Center };
        badge.Classes.Add("stepNum");
        grid.Children.Add(badge);

        var badgeContent = new Panel();
        badge.Child = badgeContent;

        var number = new TextBlock
        {
            FontWeight = FontWeight.Bold,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        number.Bind(TextBlock.TextProperty, new Binding("Number"));
        // The ! negates IsDone, so the number and the check mark added below are never shown at
        // the same time. They share one Panel cell, so each one replaces the other.
        number.Bind(Visual.IsVisibleProperty, new Binding("!IsDone"));
        badgeContent.Children.Add(number);

        var check = new PathIcon
        {
            FlowDirection = FlowDirection.LeftToRight,
            Width = 14,
            Height = 14
        };
        // If there is no application or the IconCheck resource is not a Geometry, the icon stays
        // empty and a finished step shows a blank badge.
        if (Application.Current != null
            && Application.Current.TryFindResource("IconCheck", out var icon)
            && icon is Geometry geometry)
        {
            check.Data = geometry;
        }
        check.Bind(Visual.IsVisibleProperty, new Binding("IsDone"));
        badgeContent.Children.Add(check);

        var text = new StackPanel
        {
            Margin = new Thickness(12, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
            Spacing = 1
        };
        // Column 1 is the star column, so the text fills whatever width the Auto-sized badge
        // leaves.
        Grid.SetColumn(text, 1);
        grid.Children.Add(text);

        var title = new TextBlock
        {
            FontWeight = FontWeight.Bold,
            FontSize = 14
        };
        title.Bind(TextBlock.TextProperty, new Binding("Title"));
        text.Children.Add(title);

        var description = new TextBlock();
        description.Bind(TextBlock.TextProperty, new Binding("Subtitle"));
        description.Classes.Add("muted");
        description.Classes.Add("small");
        text.Children.Add(description);

        return step;
    }
}
