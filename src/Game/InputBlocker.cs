using MDSAPI.Players;

namespace SCH1_StackLimitPlus.Game;

/// <summary>
/// Frees the cursor and holds the player still while a menu is up. Counted, so each Block pairs
/// with one Unblock and the last Unblock gives the controls back.
/// </summary>
public static class InputBlocker
{
    static int _count;

    public static void Block()
    {
        if (_count++ > 0) return;
        Set(blocked: true);
    }

    public static void Unblock()
    {
        if (_count == 0 || --_count > 0) return;
        Set(blocked: false);
    }

    /// <summary>Forgets every Block: the scene's controls start free of them.</summary>
    public static void Reset() => _count = 0;

    static void Set(bool blocked)
    {
        Controls.SetCursorFree(blocked);
        Controls.SetLookEnabled(!blocked);
        Controls.SetMovementEnabled(!blocked);
    }
}
