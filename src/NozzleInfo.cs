namespace TechnicLibraryManager
{
    /// <summary>
    /// One nozzle: its type (for example "S" or "D"), the type's display name and a diameter in
    /// millimetres.
    /// </summary>
    public class NozzleInfo
    {
        public string NozzleType { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public double NozzleDiameter { get; set; }
    }
}
