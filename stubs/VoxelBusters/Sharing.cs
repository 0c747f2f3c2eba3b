// Stands in for VoxelBusters.NativePlugins' share sheet (only what the scripts call). There is no
// device share sheet: ShowView logs that the sheet opened and never answers, so no share completes
// on its own.
using UnityEngine;

namespace VoxelBusters.NativePlugins
{
    public class ShareSheet
    {
        public void AttachImage(Texture2D texture) { }
    }

    public class Sharing
    {
        public delegate void SharingCompletion(eShareResult _result);

        public void ShowView(ShareSheet shareSheet, SharingCompletion onCompletion)
        {
            Debug.Log("Share sheet shown");
        }
    }

    public static class NPBinding
    {
        public static readonly Sharing Sharing = new Sharing();
    }
}
