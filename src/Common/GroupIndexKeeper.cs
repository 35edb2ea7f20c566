/*
 * Returns 0, 1, 2 and so on from one static counter, giving page group keys distinct suffixes.
 */
namespace PellaRa.BridaRa.View.UI.Common;
public static class GroupIndexKeeper
{
    private static int _index = 0;
    public static int NextIndex()
    {
        return _index++;
    }
}
