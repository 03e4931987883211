// Stand-in for Jotunn, the modding library BetterSummon depends on (not served): its GUID.
namespace Jotunn;

public static class Main
{
    public const string ModGuid = "com.jotunn.jotunn";
}
