using System;
using System.Collections.Generic;
using System.IO;

namespace FenbeRa.LEDNET3
{
    /// <summary>
    /// Uploads files to a controller's SD card, the older way (LEC3FileUploader) or with numbered
    /// packets (LEC3FileUploader2025).
    /// </summary>
    public interface ILEC3FileUploader
    {
        /// <summary>
        /// Bytes sent so far and the total, as the upload goes on.
        /// </summary>
        event Action<int, int> UploadedDataEvent;

        /// <summary>
        /// File name, file index and error text when an upload fails.
        /// </summary>
        event Action<string, int, string> ErrorOccurredEvent;

        void UploadMultipleFiles(List<(string, Stream)> items);
    }
}
