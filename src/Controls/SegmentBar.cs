/*
 * A level meter drawn as a row of rounded segments: the first ActiveCount of Segments are lit,
 * green at the low end, amber past 60% and red past 85%, the rest stay dark. It has no children and
 * redraws whenever either count changes.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace BrileBex.Controls;

public sealed class SegmentBar : Control
{
    public static readonly StyledProperty<int> ActiveCountProperty =
        AvaloniaProperty.Register<SegmentBar, int>(nameof(ActiveCount));

    public static readonly StyledProperty<int> SegmentsProperty =
        AvaloniaProperty.Register<SegmentBar, int>(nameof(Segments), 10);

    private static readonly IBrush Off = new SolidColorBrush(Color.Parse("#2C2F36"));
    private static readonly IBrush Normal = new SolidColorBrush(Color.Parse("#2ECC94"));
    private static readonly IBrush Warm = new SolidColorBrush(Color.Parse("#F0A020"));
    private static readonly IBrush Hot = new SolidColorBrush(Color.Parse("#F85149"));

    static SegmentBar()
    {
        AffectsRender<SegmentBar>(ActiveCountProperty, SegmentsProperty);
    }

    public int ActiveCount { get => GetValue(ActiveCountProperty); set => SetValue(ActiveCountProperty, value); }
    public int Segments { get => GetValue(SegmentsProperty); set => SetValue(SegmentsProperty, value); }

    protected override Size MeasureOverride(Size availableSize) => new(0, 8);

    public override void Render(DrawingContext context)
    {
        int n = Math.Max(1, Segments);
        const double gap = 2;
        double w = (Bounds.Width - gap * (n - 1)) / n, h = Bounds.Height;
        if (w <= 0 || h <= 0) return;
        for (int i = 0; i < n; i++)
        {
            var brush = i >= ActiveCount ? Off : i >= n * 0.85 ? Hot : i >= n * 0.6 ? Warm : Normal;
            context.DrawRectangle(brush, null, new RoundedRect(new Rect(i * (w + gap), 0, w, h), 1.5));
        }
    }
}
