/*
 * Enumerations naming input backends and sample encodings for audio capture.
 */
namespace Spectra.Audio;

public enum AudioInputBackend
{
    CoreAudio,
    Wasapi,
    WasapiLoopback,
    Asio,
    Offline,
    Synthetic
}

public enum AudioSampleEncoding
{
    Float32,
    PcmInteger
}
