/*
 * Drives a rotating promo card: two PromoItemVm entries, starting with the first, advance on a
 * seven-second DispatcherTimer and wrap back to the start. Rotation is skipped while IsHovered is
 * true, and OpenCommand launches the current item's URL through the shell. The timer starts in the
 * constructor and runs until Dispose stops it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Threading;
using GalaSoft.MvvmLight;
using NeatView.Misc;

namespace CalvaLix.ViewModels.Chrome;

public class PromoCardVm : ViewModelBase, IDisposable
{
    private readonly DispatcherTimer _timer;
    private int _index;
    private PromoItemVm _current;
    private bool _isHovered;
    private readonly IReadOnlyList<PromoItemVm> _items;

    public PromoCardVm()
    {
        // name and tagline are passed as translation keys; PromoItemVm resolves them on each read.
        _items = new List<PromoItemVm>
        {
            new PromoItemVm(
                imageKey: "indalo",
                name: "BradeToSubtitle",
                tagline: "BradeToCaption",
                url: "https://promo.example/?utm_source=calvalix&utm_medium=chrome-popup&utm_campaign=u2ny4&utm_content=indalo",
                color: "#1C2A1D"),
            new PromoItemVm(
                imageKey: "1337thegame",
                name: "BradeToAssistSubtitle",
                tagline: "BradeToAssistCaption",
                url: "https://promo.example/?utm_source=calvalix&utm_medium=chrome-popup&utm_campaign=u2ny4&utm_content=assist",
                color: "#002226"),
        };

        // Matches _index's starting value of 0, so the first tick moves to the second item.
        Current = _items[0];

        _timer = new DispatcherTimer
        {
            Interval = TimeSpan.FromSeconds(7),
        };
        _timer.Tick += OnTick;
        _timer.Start();
    }

    public void Dispose()
    {
        _timer?.Stop();
    }

    public IReadOnlyList<PromoItemVm> Items => _items;

    public PromoItemVm Current
    {
        get => _current;
        private set
        {
            _current = value;
            RaisePropertyChanged(nameof(Current));
        }
    }

    public bool IsHovered
    {
        get => _isHovered;
        set
        {
            _isHovered = value;
            RaisePropertyChanged(nameof(IsHovered));
        }
    }

    public ICommand OpenCommand => new DelegateCommand(OpenCurrent);

    private void OnTick(object? sender, EventArgs e)
    {
        // Hovered ticks are skipped while the timer keeps running, so rotation resumes on the
        // first tick after hovering ends. Example with two items: index 0 becomes 1, then (1 + 1)
        // % 2 = 0.
        if (_isHovered || _items.Count <= 1) return;
        _index = (_index + 1) % _items.Count;
        Current = _items[_index];
    }

    private void OpenCurrent()
    {
        var url = Current?.Url;
        // A null or empty URL does nothing, and any exception from launching it is discarded.
        if (string.IsNullOrEmpty(url)) return;
        try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url) { UseShellExecute = true }); } catch { /* ignore */ }
    }
}
