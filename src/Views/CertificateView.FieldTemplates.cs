/*
 * Turns any item with Label and Value properties into label/value controls through path bindings,
 * so the item's type is never checked here. Three data templates build one pair each, in different
 * layouts, and two panel templates supply the containers that arrange many pairs: a two-column
 * grid or a horizontal strip. Each template call builds fresh controls, so rendered items share no
 * control instances; the static readonly fields themselves are created once for the class.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;

namespace BrileBex.Views;

public partial class CertificateView : UserControl
{
    /// <summary>
    /// Label and bold value sit side by side 5px apart, and the 18px right margin keeps the gap to
    /// the next pair inside the template, so it suits panels that add no spacing of their own.
    /// </summary>
    private static readonly FuncDataTemplate<object> InlineFieldTemplate =
        new FuncDataTemplate<object>((_, _) => new StackPanel() {
            Orientation = Orientation.Horizontal,
            Spacing = 5d,
            Margin = new Thickness(0d, 0d, 18d, 0d),
            Children = 
            {
                new TextBlock() {
                    // The `!` indexer attaches a binding to the property instead of assigning a
                    // fixed value, so the text follows the item's Label.
                    [!TextBlock.TextProperty] = new Binding("Label"),
                    Classes = 
                    {
                        "label"
                    },
                    FontSize = 11d
                },
                new TextBlock() {
                    // The value is drawn 0.5pt larger than the 11pt label and bold, which sets it
                    // apart from the label's "label" style class.
                    [!TextBlock.TextProperty] = new Binding("Value"),
                    Classes = 
                    {
                        "ltr"
                    },
                    FontSize = 11.5d,
                    FontWeight = FontWeight.Bold,
                    Foreground = Argb(0xFF374151)
                }
            }
        });

    /// <summary>
    /// With Columns fixed at 2, pairs fill the grid row by row in equal cells: five pairs give
    /// three rows, with the last right-hand cell left empty.
    /// </summary>
    private static readonly FuncTemplate<Panel?> TwoColumnPanelTemplate =
        new FuncTemplate<Panel?>(() => new UniformGrid() {
            [UniformGrid.ColumnsProperty] = 2
        });

    /// <summary>
    /// The label column is a fixed 74px and the value column takes the rest as star width, so every
    /// row's value starts at the same x whatever the label lengths. MinHeight 22 keeps single-line
    /// rows at an even height.
    /// </summary>
    private static readonly FuncDataTemplate<object> FieldRowTemplate =
        new FuncDataTemplate<object>((_, _) => new Grid() {
            ColumnDefinitions = 
            {
                new ColumnDefinition(new GridLength(74d, GridUnitType.Pixel)),
                new ColumnDefinition(new GridLength(1d, GridUnitType.Star))
            },
            MinHeight = 22d,
            Margin = new Thickness(0d, 1d, 16d, 1d),
            Children = 
            {
                new TextBlock() {
                    [!TextBlock.TextProperty] = new Binding("Label"),
                    Classes = 
                    {
                        "label"
                    },
                    FontSize = 11d,
                    VerticalAlignment = VerticalAlignment.Center
                },
                new TextBlock() {
                    // Column 1 is the star column. Long values wrap, but MaxLines 2 with
                    // CharacterEllipsis cuts anything past the second line and ends it with an
                    // ellipsis.
                    [Grid.ColumnProperty] = 1,
                    [!TextBlock.TextProperty] = new Binding("Value"),
                    Classes = 
                    {
                        "ltr"
                    },
                    FontSize = 11.5d,
                    FontWeight = FontWeight.Medium,
                    HorizontalAlignment = HorizontalAlignment.Left,
                    VerticalAlignment = VerticalAlignment.Center,
                    TextWrapping = TextWrapping.Wrap,
                    MaxLines = 2,
                    TextTrimming = TextTrimming.CharacterEllipsis
                }
            }
        });

    /// <summary>
    /// A horizontal StackPanel never wraps, so a long strip runs past the available width instead
    /// of starting a new line. Spacing 18 places the gaps between pairs.
    /// </summary>
    private static readonly FuncTemplate<Panel?> HorizontalPanelTemplate =
        new FuncTemplate<Panel?>(() => new StackPanel() {
            Orientation = Orientation.Horizontal,
            Spacing = 18d
        });

    /// <summary>
    /// This matches the inline template except for the right margin. It relies on the strip's 18px
    /// Spacing, whereas the inline template combined with that strip would leave 36px between
    /// pairs.
    /// </summary>
    private static readonly FuncDataTemplate<object> CompactFieldTemplate =
        new FuncDataTemplate<object>((_, _) => new StackPanel() {
            Orientation = Orientation.Horizontal,
            Spacing = 5d,
            Children = 
            {
                new TextBlock() {
                    [!TextBlock.TextProperty] = new Binding("Label"),
                    Classes = 
                    {
                        "label"
                    },
                    FontSize = 11d
                },
                new TextBlock() {
                    [!TextBlock.TextProperty] = new Binding("Value"),
                    Classes = 
                    {
                        "ltr"
                    },
                    FontSize = 11.5d,
                    FontWeight = FontWeight.Bold,
                    Foreground = Argb(0xFF374151)
                }
            }
        });

    // The page's item panels and item templates, each a fresh build of the templates above.
    private static Panel? BuildSpecsPanel() => TwoColumnPanelTemplate.Build();
    private static Control? BuildSpecItemTemplate() => FieldRowTemplate.Build(null);
    private static Panel? BuildStatsPanel() => HorizontalPanelTemplate.Build();
    private static Control? BuildStatItemTemplate() => CompactFieldTemplate.Build(null);
}
