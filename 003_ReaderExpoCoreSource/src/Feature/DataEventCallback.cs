/*
 * Handler signature through which features pass reader data to their subscribers.
 */
using TORRADOR.Readers.FullPage;

using ReaderExpoCore.Source.Reader;

namespace ReaderExpoCore.Source.Feature {
    public delegate void DataEventCallback(ReaderData aData);
}
