/*
 * Builds a fixed-size, right-to-left certificate page entirely in code as a four-row grid: a dark
 * header, an accent strip, the body and the footer. Every changing value comes from a string
 * binding such as "Number", "Tests" or "Samples", resolved against whatever DataContext
 * the view is given, so renaming a view-model property means updating the matching string here.
 * AddPageStyles registers the page's class-based styles once, and the builders only attach class
 * names. Bound booleans switch state classes such as passed, warn or failed. Small static helpers
 * create styled or bound TextBlocks and shared pieces such as section headers, which keeps each
 * builder short.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Media.Immutable;
using Avalonia.Platform;
using Avalonia.Styling;
using BrileBex.ViewModels;

namespace BrileBex.Views;

public partial class CertificateView : UserControl
{
    /// <summary>
    /// The constructor only calls the hand-written InitializeComponent and loads no markup file, so
    /// the whole tree exists as soon as the view is created.
    /// </summary>
    public CertificateView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The uint is read as 0xAARRGGBB, so 0xFFFFB900 is fully opaque (alpha FF) and is the accent
    /// colour reused for the strip, the section marks and the highlighted header text.
    /// </summary>
    private static IBrush Argb(uint value) => new ImmutableSolidColorBrush(value);

    /// <summary>
    /// 794 by 1123 units is A4 at 96 units per inch: 210 mm / 25.4 × 96 ≈ 793.7 and 297 mm / 25.4 ×
    /// 96 ≈ 1122.5, both rounded. The TempCard data template is registered on the view itself, so
    /// the CpuTemp and GpuTemp ContentControls in the body find it by searching up the tree. Each
    /// builder sets its own Grid row, so a section's position comes from those calls and not from
    /// the order of Add. The body takes the star row and absorbs any leftover height.
    /// </summary>
    private void InitializeComponent()
    {
        Width = 794;
        Height = 1123;
        FlowDirection = FlowDirection.RightToLeft;
        Background = Argb(0xFFFFFFFF);
        Foreground = Argb(0xFF1D2129);
        FontSize = 12;

        AddPageStyles();
        DataTemplates.Add(new FuncDataTemplate<TempCard>((_, _) => BuildTempCardTemplate()));

        var root = new Grid { RowDefinitions = new RowDefinitions("Auto,Auto,*,Auto") };
        root.Children.Add(BuildHeader());

        var accent = new Border { Height = 5, Background = Argb(0xFFFFB900) };
        Grid.SetRow(accent, 1);
        root.Children.Add(accent);

        root.Children.Add(BuildBody());
        root.Children.Add(BuildFooter());
        Content = root;
    }

    /// <summary>
    /// Styles apply in the order they are added, and when two styles match with the same priority
    /// the later one wins. The code below relies on that order: "result ok" comes after "result",
    /// each pill state after the plain pill, and the verdict states in the order passed, warn,
    /// failed, so if two verdict flags were true at once the failed colours would show.
    /// </summary>
    private void AddPageStyles()
    {
        // The page flows right to left, so Latin text, numbers, phone numbers and web addresses
        // carry the ltr class to lay out left to right inside the mirrored page.
        Styles.Add(StyleFor(x => x.OfType<TextBlock>().Class("ltr"),
            new Setter(Visual.FlowDirectionProperty, FlowDirection.LeftToRight)));
        Styles.Add(StyleFor(x => x.OfType<TextBlock>().Class("label"),
            new Setter(TextBlock.ForegroundProperty, Argb(0xFF6B7280)),
            new Setter(TextBlock.FontSizeProperty, 11.5)));
        Styles.Add(StyleFor(x => x.OfType<TextBlock>().Class("section"),
            new Setter(TextBlock.FontSizeProperty, 13.5),
            new Setter(TextBlock.FontWeightProperty, FontWeight.Bold),
            new Setter(TextBlock.ForegroundProperty, Argb(0xFF111318))));
        // Gives the tests, specs and chart boxes a shared look: light fill, a 1-unit border,
        // 12-unit rounded corners and padding, which the builders override locally where they need
        // different padding.
        Styles.Add(StyleFor(x => x.OfType<Border>().Class("box"),
            new Setter(Border.BackgroundProperty, Argb(0xFFF7F8FA)),
            new Setter(Border.BorderBrushProperty, Argb(0xFFE6E8EC)),
            new Setter(Border.BorderThicknessProperty, new Thickness(1)),
            new Setter(Border.CornerRadiusProperty, new CornerRadius(12)),
            new Setter(Decorator.PaddingProperty, new Thickness(16, 12, 16, 12))));
        // A 4×14 accent bar, vertically centred, used by SectionHeader in front of each section
        // title.
        Styles.Add(StyleFor(x => x.OfType<Border>().Class("mark"),
            new Setter(Layoutable.WidthProperty, 4d),
            new Setter(Layoutable.HeightProperty, 14d),
            new Setter(Border.CornerRadiusProperty, new CornerRadius(2)),
            new Setter(Border.BackgroundProperty, Argb(0xFFFFB900)),
            new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center)));
        // These colours need both classes: a TextBlock with "normal" but without "temp" keeps its
        // inherited colour.
        Styles.Add(StyleFor(x => x.OfType<TextBlock>().Class("temp").Class("normal"),
            new Setter(TextBlock.ForegroundProperty, Argb(0xFF0E9F6E))));
        Styles.Add(StyleFor(x => x.OfType<TextBlock>().Class("temp").Class("warm"),
            new Setter(TextBlock.ForegroundProperty, Argb(0xFFD97706))));
        Styles.Add(StyleFor(x => x.OfType<TextBlock>().Class("temp").Class("hot"),
            new Setter(TextBlock.ForegroundProperty, Argb(0xFFDC2626))));
        // NthChild(1, 2) matches the 1st, 3rd, 5th and every second item presenter after that, and
        // only testRow borders inside those presenters get the top rule.
        Styles.Add(StyleFor(x => x.OfType<ContentPresenter>().NthChild(1, 2).Descendant().OfType<Border>().Class("testRow"),
            new Setter(Border.BorderBrushProperty, Argb(0xFFE6E8EC)),
            new Setter(Border.BorderThicknessProperty, new Thickness(0, 1, 0, 0))));
        // A result TextBlock is red unless it also has the ok class, in which case the next style,
        // added later, turns it green.
        Styles.Add(StyleFor(x => x.OfType<TextBlock>().Class("result"),
            new Setter(TextBlock.ForegroundProperty, Argb(0xFFDC2626))));
        Styles.Add(StyleFor(x => x.OfType<TextBlock>().Class("result").Class("ok"),
            new Setter(TextBlock.ForegroundProperty, Argb(0xFF0E9F6E))));
        // Pill text colour is set through descendant selectors, so any TextBlock inside a pill
        // takes the state colour without needing its own class.
        Styles.Add(StyleFor(x => x.OfType<Border>().Class("pill"),
            new Setter(Border.BackgroundProperty, Argb(0xFFEEF0F3)),
            new Setter(Border.CornerRadiusProperty, new CornerRadius(10)),
            new Setter(Decorator.PaddingProperty, new Thickness(10, 3, 10, 3))));
        Styles.Add(StyleFor(x => x.OfType<Border>().Class("pill").Descendant().OfType<TextBlock>(),
            new Setter(TextBlock.ForegroundProperty, Argb(0xFF6B7280))));
        Styles.Add(StyleFor(x => x.OfType<Border>().Class("pill").Class("normal"),
            new Setter(Border.BackgroundProperty, Argb(0xFFD1FAE5))));
        Styles.Add(StyleFor(x => x.OfType<Border>().Class("pill").Class("normal").Descendant().OfType<TextBlock>(),
            new Setter(TextBlock.ForegroundProperty, Argb(0xFF047857))));
        Styles.Add(StyleFor(x => x.OfType<Border>().Class("pill").Class("warm"),
            new Setter(Border.BackgroundProperty, Argb(0xFFFEF3C7))));
        Styles.Add(StyleFor(x => x.OfType<Border>().Class("pill").Class("warm").Descendant().OfType<TextBlock>(),
            new Setter(TextBlock.ForegroundProperty, Argb(0xFFB45309))));
        Styles.Add(StyleFor(x => x.OfType<Border>().Class("pill").Class("hot"),
            new Setter(Border.BackgroundProperty, Argb(0xFFFEE2E2))));
        Styles.Add(StyleFor(x => x.OfType<Border>().Class("pill").Class("hot").Descendant().OfType<TextBlock>(),
            new Setter(TextBlock.ForegroundProperty, Argb(0xFFB91C1C))));
        // This style sets only the verdict box's shape. Its colours come entirely from whichever
        // of passed, warn or failed BuildVerdict has switched on, so with none of them true these
        // styles give it no fill or border colour.
        Styles.Add(StyleFor(x => x.OfType<Border>().Class("verdict"),
            new Setter(Border.CornerRadiusProperty, new CornerRadius(14)),
            new Setter(Decorator.PaddingProperty, new Thickness(16, 10, 16, 10)),
            new Setter(Border.BorderThicknessProperty, new Thickness(1))));
        Styles.Add(StyleFor(x => x.OfType<Border>().Class("verdict").Class("passed"),
            new Setter(Border.BackgroundProperty, Argb(0xFFECFDF5)),
            new Setter(Border.BorderBrushProperty, Argb(0xFFA7F3D0))));
        // The icon disc and the title are coloured through the outer box's state class, so
        // BuildVerdict only has to toggle classes on that one border.
        Styles.Add(StyleFor(x => x.OfType<Border>().Class("verdict").Class("passed").Descendant().OfType<Border>().Class("verdictIcon"),
            new Setter(Border.BackgroundProperty, Argb(0xFF10B981))));
        Styles.Add(StyleFor(x => x.OfType<Border>().Class("verdict").Class("passed").Descendant().OfType<TextBlock>().Class("verdictTitle"),
            new Setter(TextBlock.ForegroundProperty, Argb(0xFF047857))));
        Styles.Add(StyleFor(x => x.OfType<Border>().Class("verdict").Class("warn"),
            new Setter(Border.BackgroundProperty, Argb(0xFFFFFBEB)),
            new Setter(Border.BorderBrushProperty, Argb(0xFFFDE68A))));
        Styles.Add(StyleFor(x => x.OfType<Border>().Class("verdict").Class("warn").Descendant().OfType<Border>().Class("verdictIcon"),
            new Setter(Border.BackgroundProperty, Argb(0xFFF59E0B))));
        Styles.Add(StyleFor(x => x.OfType<Border>().Class("verdict").Class("warn").Descendant().OfType<TextBlock>().Class("verdictTitle"),
            new Setter(TextBlock.ForegroundProperty, Argb(0xFFB45309))));
        Styles.Add(StyleFor(x => x.OfType<Border>().Class("verdict").Class("failed"),
            new Setter(Border.BackgroundProperty, Argb(0xFFFEF2F2)),
            new Setter(Border.BorderBrushProperty, Argb(0xFFFECACA))));
        Styles.Add(StyleFor(x => x.OfType<Border>().Class("verdict").Class("failed").Descendant().OfType<Border>().Class("verdictIcon"),
            new Setter(Border.BackgroundProperty, Argb(0xFFEF4444))));
        Styles.Add(StyleFor(x => x.OfType<Border>().Class("verdict").Class("failed").Descendant().OfType<TextBlock>().Class("verdictTitle"),
            new Setter(TextBlock.ForegroundProperty, Argb(0xFFB91C1C))));
    }

    /// <summary>
    /// Builds the dark band as a two-column grid. The brand row and the large title stack in the
    /// first column, and a key/value info grid spans both rows in the Auto column, which the
    /// right-to-left page puts at the visual left.
    /// </summary>
    private Control BuildHeader()
    {
        var header = new Border
        {
            Background = Argb(0xFF16171B),
            Padding = new Thickness(40, 20, 40, 18),
        };
        Grid.SetRow(header, 0);

        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            RowDefinitions = new RowDefinitions("Auto,Auto"),
        };
        header.Child = grid;

        var brandRow = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 10 };
        // The logo bitmap is decoded from the application's embedded assets every time a view is
        // built, and drawn at 40×40 whatever its pixel size.
        using var logo = AssetLoader.Open(new Uri("avares://BrileBex/Assets/valbenix-logo-128.png"));
        brandRow.Children.Add(new Image
        {
            Source = new Bitmap(logo),
            Width = 40,
            Height = 40,
        });
        var brandText = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        var brandName = Bound("ShopTitle");
        brandName.Foreground = Argb(0xFFFFFFFF);
        brandName.FontSize = 15;
        brandName.FontWeight = FontWeight.Bold;
        brandText.Children.Add(brandName);
        // Local property values such as this colour and size take priority over style setters, so
        // they hold even where page styles also match.
        var website = Bound("Website", "ltr");
        website.Foreground = Argb(0xFFFFB900);
        website.FontSize = 11;
        website.HorizontalAlignment = HorizontalAlignment.Left;
        brandText.Children.Add(website);
        brandRow.Children.Add(brandText);
        grid.Children.Add(brandRow);

        var titles = new StackPanel { Margin = new Thickness(0, 12, 0, 0), Spacing = 0 };
        Grid.SetRow(titles, 1);
        titles.Children.Add(new TextBlock
        {
            Text = "گواهی تست پایداری سیستم",
            Foreground = Argb(0xFFFFFFFF),
            FontSize = 27,
            FontWeight = FontWeight.Bold,
        });
        // The English subtitle is fixed text rather than a binding, and it is laid out left to
        // right with wide letter spacing.
        var subtitle = Text("SYSTEM STABILITY CERTIFICATE", "ltr");
        subtitle.Foreground = Argb(0xFFFFB900);
        subtitle.FontSize = 11.5;
        subtitle.FontWeight = FontWeight.Medium;
        subtitle.LetterSpacing = 2.5;
        subtitle.HorizontalAlignment = HorizontalAlignment.Left;
        titles.Children.Add(subtitle);
        grid.Children.Add(titles);

        // Four Auto rows hold the certificate number, the issue date and two optional rows. An
        // invisible control takes no space, so a hidden row collapses to zero height. Bottom
        // alignment keeps the block level with the big title rather than with the brand row.
        var info = new Grid
        {
            VerticalAlignment = VerticalAlignment.Bottom,
            ColumnDefinitions = new ColumnDefinitions("Auto,Auto"),
            RowDefinitions = new RowDefinitions("Auto,Auto,Auto,Auto"),
            Margin = new Thickness(24, 0, 0, 4),
        };
        Grid.SetColumn(info, 1);
        Grid.SetRowSpan(info, 2);
        // Styles added to this grid reach only its descendants, so the k and v classes have no
        // effect anywhere else on the page.
        info.Styles.Add(StyleFor(x => x.OfType<TextBlock>().Class("k"),
            new Setter(TextBlock.ForegroundProperty, Argb(0xFF9AA0AA)),
            new Setter(TextBlock.FontSizeProperty, 11d),
            new Setter(Layoutable.MarginProperty, new Thickness(0, 2, 12, 2)),
            new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center)));
        info.Styles.Add(StyleFor(x => x.OfType<TextBlock>().Class("v"),
            new Setter(TextBlock.ForegroundProperty, Argb(0xFFFFFFFF)),
            new Setter(TextBlock.FontSizeProperty, 12.5),
            new Setter(TextBlock.FontWeightProperty, FontWeight.Medium),
            new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center),
            new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Left)));

        AddCell(info, Text("شماره گواهی", "k"), 0, 0);
        // The number gets both the v style and left-to-right flow. Its local accent colour and
        // bold weight override the white, medium-weight v setters.
        var number = Bound("Number", "v", "ltr");
        number.Foreground = Argb(0xFFFFB900);
        number.FontWeight = FontWeight.Bold;
        AddCell(info, number, 0, 1);

        AddCell(info, Text("تاریخ صدور", "k"), 1, 0);
        AddCell(info, Bound("DateText", "v"), 1, 1);

        // The label and the value of each optional row bind to the same flag, so they always show
        // or hide together.
        AddCell(info, VisibleWhen(Text("صادرشده برای", "k"), "HasCustomerName"), 2, 0);
        AddCell(info, VisibleWhen(Bound("CustomerName", "v"), "HasCustomerName"), 2, 1);

        AddCell(info, VisibleWhen(Text("شماره سفارش", "k"), "HasOrderNumber"), 3, 0);
        AddCell(info, VisibleWhen(Bound("OrderNumber", "v"), "HasOrderNumber"), 3, 1);

        grid.Children.Add(info);
        return header;
    }

    /// <summary>
    /// Five rows with 12 units between them: verdict, temperature cards, tests, specs and the chart
    /// section. Only the chart section's row is star-sized, so the chart stretches to fill whatever
    /// height the page leaves.
    /// </summary>
    private Control BuildBody()
    {
        var body = new Grid
        {
            Margin = new Thickness(40, 16, 40, 14),
            RowDefinitions = new RowDefinitions("Auto,Auto,Auto,Auto,*"),
            RowSpacing = 12,
        };
        Grid.SetRow(body, 2);

        body.Children.Add(BuildVerdict());

        // Two equal star columns with a fixed 14-unit gutter between them. On this page column 0
        // sits on the right.
        var cards = new Grid { ColumnDefinitions = new ColumnDefinitions("*,14,*") };
        Grid.SetRow(cards, 1);
        // The card's content is the bound object itself, and the TempCard data template registered
        // in InitializeComponent turns it into controls.
        var cpuCard = new ContentControl();
        Grid.SetColumn(cpuCard, 0);
        cpuCard.Bind(ContentControl.ContentProperty, new Binding("CpuTemp"));
        cards.Children.Add(cpuCard);
        var gpuCard = new ContentControl();
        Grid.SetColumn(gpuCard, 2);
        gpuCard.Bind(ContentControl.ContentProperty, new Binding("GpuTemp"));
        cards.Children.Add(gpuCard);
        body.Children.Add(cards);

        var testsSection = new StackPanel { Spacing = 6 };
        Grid.SetRow(testsSection, 2);
        testsSection.Children.Add(SectionHeader(Text("آزمون\u200Cهای انجام\u200Cشده", "section")));
        // The local zero padding replaces the box class padding, so test rows can run edge to edge
        // with their separator borders.
        var testsBox = new Border { Classes = { "box" }, Padding = new Thickness(0) };
        // The factory runs for each generated item, so every row gets its own control tree.
        var tests = new ItemsControl
        {
            ItemTemplate = new FuncDataTemplate<TestRow>((_, _) => BuildTestRowTemplate()),
        };
        tests.Bind(ItemsControl.ItemsSourceProperty, new Binding("Tests"));
        testsBox.Child = tests;
        testsSection.Children.Add(testsBox);
        body.Children.Add(testsSection);

        var specsSection = new StackPanel { Spacing = 6 };
        Grid.SetRow(specsSection, 3);
        specsSection.Children.Add(SectionHeader(Text("مشخصات سیستم", "section")));
        var specsBox = new Border { Classes = { "box" }, Padding = new Thickness(16, 8, 16, 8) };
        // Both the panel that arranges the items and the per-item template come from builder
        // methods, so the specs list uses its own layout instead of the default vertical stack.
        var specs = new ItemsControl
        {
            ItemsPanel = new FuncTemplate<Panel?>(() => BuildSpecsPanel()),
            ItemTemplate = new FuncDataTemplate<LabeledValue>((_, _) => BuildSpecItemTemplate()),
        };
        specs.Bind(ItemsControl.ItemsSourceProperty, new Binding("Specs"));
        specsBox.Child = specs;
        specsSection.Children.Add(specsBox);
        body.Children.Add(specsSection);

        body.Children.Add(BuildChartSection());
        return body;
    }

    /// <summary>
    /// The box's state classes follow three bound booleans. The icon switches between a shield for
    /// any state that is not failed and a warning glyph for failed, so the warn state shows the
    /// shield on the warn colours.
    /// </summary>
    private Control BuildVerdict()
    {
        var verdict = new Border { Classes = { "verdict" } };
        Grid.SetRow(verdict, 0);
        // BindClass adds the class while the bound value is true and removes it while it is false.
        verdict.BindClass("passed", new Binding("IsPassed"), null!);
        verdict.BindClass("warn", new Binding("IsPassedHot"), null!);
        verdict.BindClass("failed", new Binding("IsFailed"), null!);

        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*") };
        verdict.Child = grid;

        var icon = new Border
        {
            Classes = { "verdictIcon" },
            Width = 40,
            Height = 40,
            CornerRadius = new CornerRadius(20),
            VerticalAlignment = VerticalAlignment.Center,
        };
        // A plain Panel overlays both icons in the same cell, and their visibility bindings decide
        // which one shows.
        var iconPanel = new Panel();
        // The shield keeps left-to-right flow, so the right-to-left page does not mirror the
        // glyph.
        var shield = new PathIcon
        {
            Data = FindGeometry("IconShieldCheck"),
            Foreground = Argb(0xFFFFFFFF),
            Width = 21,
            Height = 21,
            FlowDirection = FlowDirection.LeftToRight,
        };
        // "!IsFailed" negates the bound boolean, so exactly one of the two icons is visible for
        // either value of IsFailed.
        iconPanel.Children.Add(VisibleWhen(shield, "!IsFailed"));
        var warning = new PathIcon
        {
            Data = FindGeometry("IconWarning"),
            Foreground = Argb(0xFFFFFFFF),
            Width = 22,
            Height = 22,
        };
        iconPanel.Children.Add(VisibleWhen(warning, "IsFailed"));
        icon.Child = iconPanel;
        grid.Children.Add(icon);

        var texts = new StackPanel
        {
            Margin = new Thickness(12, 0, 0, 0),
            VerticalAlignment = VerticalAlignment.Center,
            Spacing = 1,
        };
        Grid.SetColumn(texts, 1);
        // The title carries the verdictTitle class, so its colour follows the verdict state. The
        // description's colour is set locally and stays the same in every state.
        var title = Bound("VerdictTitle", "verdictTitle");
        title.FontSize = 16;
        title.FontWeight = FontWeight.Bold;
        texts.Children.Add(title);
        var description = Bound("VerdictText");
        description.TextWrapping = TextWrapping.Wrap;
        description.FontSize = 11.5;
        description.Foreground = Argb(0xFF374151);
        description.LineHeight = 19;
        texts.Children.Add(description);
        grid.Children.Add(texts);

        return verdict;
    }

    /// <summary>
    /// Three rows: a heading with its legend, the chart box in the star row, and the summary values
    /// underneath.
    /// </summary>
    private Control BuildChartSection()
    {
        var section = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,*,Auto"),
            RowSpacing = 6,
        };
        Grid.SetRow(section, 4);

        var top = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        top.Children.Add(SectionHeader(Bound("ChartCaption", "section")));

        var legend = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 14,
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(legend, 1);

        var cpuLegend = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 5 };
        cpuLegend.Children.Add(LegendLine(0xFF2563EB));
        var cpuLabel = Bound("CpuLegend", "label");
        cpuLabel.FontSize = 11;
        cpuLegend.Children.Add(cpuLabel);
        legend.Children.Add(cpuLegend);

        var gpuLegend = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 5 };
        // The returned control is discarded, but the visibility binding is already attached to
        // gpuLegend. That binding hides the graphics legend whenever ShowGpuLegend is false.
        VisibleWhen(gpuLegend, "ShowGpuLegend");
        gpuLegend.Children.Add(LegendLine(0xFFE8590C));
        var gpuLabel = Text("گرافیک", "label");
        gpuLabel.FontSize = 11;
        gpuLegend.Children.Add(gpuLabel);
        legend.Children.Add(gpuLegend);

        top.Children.Add(legend);
        section.Children.Add(top);

        var chartBox = new Border { Classes = { "box" }, Padding = new Thickness(10, 8, 10, 8) };
        Grid.SetRow(chartBox, 1);
        // Left-to-right flow keeps the right-to-left page from mirroring the chart. MinHeight
        // keeps the chart at least 120 units tall even when the rows above take most of the page.
        var chart = new TempChart
        {
            FlowDirection = FlowDirection.LeftToRight,
            Light = true,
            MinHeight = 120,
        };
        // TempChart gets its data only through these three bound properties, and this view does no
        // chart arithmetic itself.
        chart.Bind(TempChart.SamplesProperty, new Binding("Samples"));
        chart.Bind(TempChart.TotalSecondsProperty, new Binding("ChartTotalSeconds"));
        chart.Bind(TempChart.SplitSecondsProperty, new Binding("ChartSplitSeconds"));
        chartBox.Child = chart;
        section.Children.Add(chartBox);

        // Each ErrorSummary item is drawn with the stat template inside the panel that
        // BuildStatsPanel returns, in the row below the chart.
        var stats = new ItemsControl
        {
            ItemsPanel = new FuncTemplate<Panel?>(() => BuildStatsPanel()),
            ItemTemplate = new FuncDataTemplate<LabeledValue>((_, _) => BuildStatItemTemplate()),
        };
        Grid.SetRow(stats, 2);
        stats.Bind(ItemsControl.ItemsSourceProperty, new Binding("ErrorSummary"));
        section.Children.Add(stats);

        return section;
    }

    /// <summary>
    /// Builds the grey band in the last page row. The first column holds the brand line, a wrapping
    /// contact list, the address and a small disclaimer, and the Auto column beside it holds the QR
    /// code with a caption.
    /// </summary>
    private Control BuildFooter()
    {
        var footer = new Border
        {
            Background = Argb(0xFFF4F5F7),
            BorderBrush = Argb(0xFFE6E8EC),
            BorderThickness = new Thickness(0, 1, 0, 0),
            Padding = new Thickness(40, 12, 40, 12),
        };
        Grid.SetRow(footer, 3);

        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        footer.Child = grid;

        var details = new StackPanel { Spacing = 3 };

        var brandLine = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        var brandName = Bound("ShopTitle");
        brandName.FontWeight = FontWeight.Bold;
        brandName.FontSize = 13.5;
        brandLine.Children.Add(brandName);
        brandLine.Children.Add(new TextBlock
        {
            Text = "|",
            Foreground = Argb(0xFFC7CBD1),
            FontSize = 13,
        });
        var tagline = Bound("ShopSlogan");
        tagline.Foreground = Argb(0xFF4B5563);
        tagline.FontSize = 12;
        tagline.VerticalAlignment = VerticalAlignment.Center;
        brandLine.Children.Add(tagline);
        details.Children.Add(brandLine);

        // A WrapPanel lets the four contacts flow onto another line when they do not fit in the
        // width the QR column leaves.
        var contacts = new WrapPanel();
        contacts.Styles.Add(StyleFor(x => x.OfType<StackPanel>().Class("c"),
            new Setter(StackPanel.OrientationProperty, Orientation.Horizontal),
            new Setter(StackPanel.SpacingProperty, 5d),
            new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 18, 0))));
        // Child() matches only direct TextBlock children of a contact, so its label and value get
        // this size while any more deeply nested text is untouched.
        contacts.Styles.Add(StyleFor(x => x.OfType<StackPanel>().Class("c").Child().OfType<TextBlock>(),
            new Setter(TextBlock.FontSizeProperty, 11.5)));
        contacts.Children.Add(Contact("وب\u200Cسایت", "Website"));
        contacts.Children.Add(Contact("تلفن پشتیبانی", "SupportPhone"));
        contacts.Children.Add(Contact("تلفن دفتر", "OfficePhone"));
        contacts.Children.Add(Contact("ایمیل", "Email"));
        details.Children.Add(contacts);

        var addressLine = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 5 };
        addressLine.Children.Add(Text("آدرس", "label"));
        var address = Bound("Address");
        address.FontSize = 11.5;
        address.Foreground = Argb(0xFF374151);
        addressLine.Children.Add(address);
        details.Children.Add(addressLine);

        // Wrapping lets long disclaimer text break across lines within the details column instead
        // of being clipped.
        var disclaimer = Bound("FooterNote");
        disclaimer.FontSize = 9.5;
        disclaimer.Foreground = Argb(0xFF9CA3AF);
        disclaimer.TextWrapping = TextWrapping.Wrap;
        disclaimer.Margin = new Thickness(0, 2, 0, 0);
        details.Children.Add(disclaimer);

        grid.Children.Add(details);

        var qrColumn = new StackPanel
        {
            Margin = new Thickness(20, 0, 0, 0),
            Spacing = 3,
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(qrColumn, 1);
        var qrFrame = new Border
        {
            Background = Argb(0xFFFFFFFF),
            Padding = new Thickness(4),
            CornerRadius = new CornerRadius(8),
            BorderBrush = Argb(0xFFE6E8EC),
            BorderThickness = new Thickness(1),
        };
        // The QR image is scaled with interpolation mode None, so module edges stay sharp instead
        // of blurring when the bitmap is stretched to 70×70.
        var qr = new Image { Width = 70, Height = 70 };
        qr.Bind(Image.SourceProperty, new Binding("Qr"));
        RenderOptions.SetBitmapInterpolationMode(qr, BitmapInterpolationMode.None);
        qrFrame.Child = qr;
        qrColumn.Children.Add(qrFrame);

        // The caption under the code is fixed text, unlike the bound Website value in the contact
        // list.
        var host = Text("shop.example", "ltr");
        host.FontSize = 10;
        host.Foreground = Argb(0xFF6B7280);
        host.HorizontalAlignment = HorizontalAlignment.Center;
        qrColumn.Children.Add(host);

        grid.Children.Add(qrColumn);
        return footer;
    }

    /// <summary>
    /// Builds one temperature card: title, the large value with its unit, the device line and an
    /// optional note on one side, and the status pill at the top of the Auto column. The value and
    /// the pill take the normal, warm or hot class from the card's status flags.
    /// </summary>
    private static Control BuildTempCardTemplate()
    {
        var card = new Border { Classes = { "box" }, Padding = new Thickness(16, 11, 16, 11) };
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        card.Child = grid;

        var texts = new StackPanel { Spacing = 0 };
        var title = Bound("Title", "label");
        title.FontSize = 12.5;
        title.FontWeight = FontWeight.Medium;
        title.Foreground = Argb(0xFF374151);
        texts.Children.Add(title);

        // The number and its unit keep left-to-right order, so "°C" follows the value.
        var reading = new StackPanel
        {
            HorizontalAlignment = HorizontalAlignment.Left,
            FlowDirection = FlowDirection.LeftToRight,
            Orientation = Orientation.Horizontal,
            Spacing = 4,
        };
        var value = StatusClasses(Bound("Value", "temp"));
        value.FontSize = 36;
        value.FontWeight = FontWeight.Bold;
        reading.Children.Add(value);
        var unit = Bound("Unit");
        unit.FontSize = 15;
        unit.Foreground = Argb(0xFF6B7280);
        unit.VerticalAlignment = VerticalAlignment.Bottom;
        unit.Margin = new Thickness(0, 0, 0, 8);
        reading.Children.Add(unit);
        texts.Children.Add(reading);

        var device = Bound("Device", "ltr", "label");
        device.FontSize = 11;
        device.HorizontalAlignment = HorizontalAlignment.Left;
        device.TextTrimming = TextTrimming.CharacterEllipsis;
        texts.Children.Add(device);
        var note = VisibleWhen(Bound("Note", "label"), "HasNote");
        note.FontSize = 10.5;
        note.Margin = new Thickness(0, 1, 0, 0);
        note.TextWrapping = TextWrapping.Wrap;
        texts.Children.Add(note);
        grid.Children.Add(texts);

        var pill = StatusClasses(new Border { Classes = { "pill" }, VerticalAlignment = VerticalAlignment.Top });
        Grid.SetColumn(pill, 1);
        var status = Bound("StatusText");
        status.FontSize = 11.5;
        status.FontWeight = FontWeight.Bold;
        pill.Child = status;
        grid.Children.Add(pill);

        return card;
    }

    /// <summary>
    /// Binds the hot, normal and warm classes to the card's status flags, which the temp and pill
    /// styles colour.
    /// </summary>
    private static T StatusClasses<T>(T control) where T : Control
    {
        control.BindClass("hot", new Binding("IsHot"), null!);
        control.BindClass("normal", new Binding("IsNormal"), null!);
        control.BindClass("warm", new Binding("IsWarm"), null!);
        return control;
    }

    /// <summary>
    /// Wraps the Style constructor so that a selector lambda and any number of setters fit in one
    /// call. Setters are added in the order given.
    /// </summary>
    private static Style StyleFor(Func<Selector?, Selector> selector, params Setter[] setters)
    {
        var style = new Style(selector);
        foreach (var setter in setters)
            style.Setters.Add(setter);
        return style;
    }

    /// <summary>
    /// Makes a TextBlock with fixed text and the given classes. With no classes it is a plain block
    /// that only inherited values and unclassed styles affect.
    /// </summary>
    private static TextBlock Text(string text, params string[] classes)
    {
        var block = new TextBlock { Text = text };
        block.Classes.AddRange(classes);
        return block;
    }

    /// <summary>
    /// Creates a TextBlock whose Text follows the named property. The path is resolved only at run
    /// time against the DataContext, not when the block is built.
    /// </summary>
    private static TextBlock Bound(string path, params string[] classes)
    {
        var block = new TextBlock();
        block.Classes.AddRange(classes);
        block.Bind(TextBlock.TextProperty, new Binding(path));
        return block;
    }

    /// <summary>
    /// Binds IsVisible to a boolean path and returns the same control, so the call can wrap a
    /// constructor inline. A "!" prefix in the path inverts the value.
    /// </summary>
    private static T VisibleWhen<T>(T control, string path) where T : Control
    {
        control.Bind(Visual.IsVisibleProperty, new Binding(path));
        return control;
    }

    /// <summary>
    /// Sets the row and column, then adds the control, so the info grid's cells read as a table of
    /// label and value pairs.
    /// </summary>
    private static void AddCell(Grid grid, Control control, int row, int column)
    {
        Grid.SetRow(control, row);
        Grid.SetColumn(control, column);
        grid.Children.Add(control);
    }

    /// <summary>
    /// Puts the mark-styled accent bar before the title. In right-to-left flow the bar therefore
    /// sits to the right of the title.
    /// </summary>
    private static StackPanel SectionHeader(TextBlock title)
    {
        var header = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        header.Children.Add(new Border { Classes = { "mark" } });
        header.Children.Add(title);
        return header;
    }

    /// <summary>
    /// Returns a 14×3 rounded bar in the given colour, used as a legend swatch beside its label.
    /// </summary>
    private static Border LegendLine(uint color) => new Border
    {
        Width = 14,
        Height = 3,
        CornerRadius = new CornerRadius(2),
        Background = Argb(color),
        VerticalAlignment = VerticalAlignment.Center,
    };

    /// <summary>
    /// Builds one contact entry: a grey label followed by its bound value. The value is bold and
    /// laid out left to right, so phone numbers and addresses keep their order on the mirrored
    /// page.
    /// </summary>
    private static StackPanel Contact(string label, string path)
    {
        var contact = new StackPanel { Classes = { "c" } };
        contact.Children.Add(Text(label, "label"));
        var value = Bound(path, "ltr");
        value.FontWeight = FontWeight.Bold;
        contact.Children.Add(value);
        return contact;
    }

    /// <summary>
    /// Looks up a shared geometry resource through the application. It returns null when there is
    /// no current application, when the key is missing, or when the resource is of another type.
    /// </summary>
    private static Geometry? FindGeometry(string key) =>
        Application.Current?.FindResource(key) as Geometry;
}
