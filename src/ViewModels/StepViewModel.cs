/*
 * Holds one setup step's fixed number, title and subtitle, plus IsActive and IsDone flags. The
 * flags are written through the base class's Set helper.
 */
namespace BrileBex.ViewModels;

public sealed class StepViewModel : ViewModelBase
{
    private bool _isActive;
    private bool _isDone;

    public StepViewModel(string number, string title, string subtitle)
    {
        Number = number;
        Title = title;
        Subtitle = subtitle;
    }

    public string Number { get; }
    public string Title { get; }
    public string Subtitle { get; }

    public bool IsActive { get => _isActive; set => Set(ref _isActive, value); }
    public bool IsDone { get => _isDone; set => Set(ref _isDone, value); }
}
