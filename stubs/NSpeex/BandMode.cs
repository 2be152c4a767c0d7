// Stand-in for the NSpeex codec (not served by NuGet): the namespace the scripts import.
namespace NSpeex
{
    public enum BandMode
    {
        Narrow,
        Wide
    }
}
