/*
 * Callback signatures for initialisation and for initialising a named scheme.
 */
namespace ReaderExpoCore.Source
{
    public delegate void InitCallback();
    public delegate void SchemeInitCallback(string schemeName);
}
