/// <summary>
/// How a connection on the map board behaves. CanSet and MustSet are made by the player, MustSet
/// ones count towards finishing the stage. Confirmed ones are already made, and Lowlighted ones are
/// confirmed but dimmed so newer ones stand out.
/// </summary>
public enum ConnectionType
{
    None,
    CanSet,
    MustSet,
    Confirmed,
    Lowlighted
}
