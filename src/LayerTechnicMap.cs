/*
 * Carries one record of material, thickness, process, gas, laser power and jet settings, plus a
 * remark and OID; each string property starts as an empty string rather than null.
 */
namespace TechnicLibraryManager
{
    public class LayerTechnicMap
    {
        public int OID { get; set; }
        public string Material { get; set; } = string.Empty;
        public double MaterialThickness { get; set; }
        public string ProcessType { get; set; } = string.Empty;
        public string CutGas { get; set; } = string.Empty;
        public double LaserPower { get; set; }
        public string JetType { get; set; } = string.Empty;
        public double JetDiameter { get; set; }
        public string Remark { get; set; } = string.Empty;
    }
}
