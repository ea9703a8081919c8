/*
 * Choices for which read images get saved and in what file format.
 */
using TORRADOR.Readers.FullPage;

namespace ReaderExpoCore.Source.Reader
{ 
    public enum ImageEncoding {
        BMP, PNG, JPEG
    }

    public enum SaveImages {
        SaveNone,
        SaveLast,
        SaveAll
    }

}
