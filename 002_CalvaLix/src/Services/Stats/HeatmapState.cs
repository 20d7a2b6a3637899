namespace CalvaLix.Services.Stats
{
    public enum HeatmapState
    {
        NotTracking,
        Online,
        Degraded,
        Offline,
    }
}
