/*
 * Exposes one shared UploadManager, created on the first read of Instance; the private constructor
 * prevents any other instance.
 */
using System.Windows.Forms;

namespace PPTZS
{
    public sealed class UploadManager
    {
        public static UploadManager Instance
        {
            get { return Nested.instance; }
        }

        private UploadManager()
        {
        }

        class Nested
        {
            internal static readonly UploadManager instance = new UploadManager();
        }
    }
}
