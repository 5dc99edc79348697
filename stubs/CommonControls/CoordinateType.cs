// Stand-in for the host program's layer-parameter CoordinateType.
namespace LayerParam
{
    public enum CoordinateType
    {
        MM
    }
}
