/*
 * Event argument types for resource loading, with values fixed at construction. One reports
 * whether loading succeeded and the resulting stream, which defaults to null. The other reports
 * bytes received against total bytes.
 */
using System;
using System.IO;

namespace DevExpress.Xpf.Utils.Native {
    public class ResourceLoadedEventArgs : EventArgs {
        public bool Loaded { get; private set; }
        public Stream ResourceStream { get; private set; }

        public ResourceLoadedEventArgs(bool loaded, Stream stream = null) {
            Loaded = loaded;
            ResourceStream = stream;
        }
    }

    public class ResourceLoadingProgressEventArgs : EventArgs {
        public long TotalBytes { get; private set; }
        public long BytesRecieved { get; private set; }

        /// <summary>
        /// Arguments come received first, then total, the reverse of the property order.
        /// </summary>
        public ResourceLoadingProgressEventArgs(long recieved, long total) {
            TotalBytes = total;
            BytesRecieved = recieved;
        }
    }
}
