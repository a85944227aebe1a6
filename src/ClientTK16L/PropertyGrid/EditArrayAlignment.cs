namespace ClientTK16L.PropertyGrid
{
    /// <summary>
    /// Named by a using alias in DevicePIKA16Control.cs; nothing in the program uses a member of
    /// it, so it has none.
    /// </summary>
    public class EditArrayAlignment
    {
    }
}
