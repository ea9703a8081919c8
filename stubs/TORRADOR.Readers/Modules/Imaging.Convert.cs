// Stand-in for the reader SDK's image conversion (Imaging.ConvertFormat).
using System;
using TORRADOR.Readers.FullPage;

namespace TORRADOR.Readers.Modules
{
    public static partial class Imaging
    {
        /// <summary>Converts aInput to aFormat; aOutput is null when it cannot.</summary>
        public static ErrorCode ConvertFormat(ImageFormats aFormat, byte[] aInput, out byte[] aOutput)
        {
            throw new NotImplementedException();
        }
    }
}
