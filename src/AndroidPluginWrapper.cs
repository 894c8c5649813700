/*
 * Keeps the three callbacks passed to SetDetails in public static fields until the next SetDetails
 * call replaces them; the listing data and identifier arguments are not stored.
 */
using JaldaFen.ZALRETRO;

public static class AndroidPluginWrapper
{
    public const int ZALRETRO_MESSAGE_ID = 108;
        
    public static ZALRETRO.ConnectedDelegate _connectedDelegate;
    public static ZALRETRO.DisconnectedDelegate _disconnectDelegate;
    public static ZALRETRO.CancelledDelegate _cancelledDelegate;

    /// <summary>
    /// Each call overwrites all three fields, so passing null for a delegate clears the one set
    /// before.
    /// </summary>
    public static void SetDetails(PeerInfo listingData, string uniqueIdentifier, ZALRETRO.ConnectedDelegate connectedDelegate, ZALRETRO.CancelledDelegate cancelledDelegate, ZALRETRO.DisconnectedDelegate disconnectedDelegate)
    {
        _connectedDelegate = connectedDelegate;
        _cancelledDelegate = cancelledDelegate;
        _disconnectDelegate = disconnectedDelegate;
    }

    public static void InitBluetooth()
    {

    }

    public static void StopConnection ()
    {

    }
}
