/// <summary>Easing curves: the value from start by distance at elapsed of duration.</summary>
public static class Interpolate
{
    /// <summary>
    /// Elapsed time past the duration is clamped, so each curve ends exactly at start plus
    /// distance. For example, start 0, distance 10, duration 2 and elapsed 1 give 5.
    /// </summary>
    public static float Linear(float start, float distance, float elapsedTime, float duration)
    {
        return distance * Clamp(elapsedTime, duration) / duration + start;
    }

    public static float EaseInQuad(float start, float distance, float elapsedTime, float duration)
    {
        float t = Clamp(elapsedTime, duration) / duration;
        return distance * t * t + start;
    }

    public static float EaseOutQuad(float start, float distance, float elapsedTime, float duration)
    {
        float t = Clamp(elapsedTime, duration) / duration;
        // Equals start + distance·(2t − t²). At t 0.5 it is three quarters of the way, fast early
        // and slowing toward the end.
        return -distance * t * (t - 2f) + start;
    }

    private static float Clamp(float elapsedTime, float duration)
    {
        return elapsedTime > duration ? duration : elapsedTime;
    }
}
