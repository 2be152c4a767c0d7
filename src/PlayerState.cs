/// <summary>
/// Playback states, from LOADING (0) through STOP and PAUSED to PLAYING (3).
/// </summary>
public enum PlayerState
{
    LOADING = 0,
    STOP = 1,
    PAUSED = 2,
    PLAYING = 3
}
