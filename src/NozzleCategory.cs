namespace TechnicLibraryManager
{
    /// <summary>
    /// One nozzle type as the jet type list shows it.
    /// </summary>
    public class NozzleCategory
    {
        public string NozzleType { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
    }
}
