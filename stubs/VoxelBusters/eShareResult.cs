// Stands in for VoxelBusters.NativePlugins' share result (only the value the scripts test).
namespace VoxelBusters.NativePlugins
{
    public enum eShareResult
    {
        COMPLETED
    }
}
