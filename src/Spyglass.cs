/// <summary>
/// Spyglass, attached by the item of the same name: while the ship carries it, the camera pulls
/// back to show more of the sea (ShipCamera).
/// </summary>

public class Spyglass : Buff { }
