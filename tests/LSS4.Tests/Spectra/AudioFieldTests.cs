using System;
using Spectra.Audio;
using Spectra.Visualization;
using Xunit;

namespace LSS4.Tests.Spectra;

public class AudioFieldTests
{
    [Fact]
    public void SpectrumRibbonLightsEachColumnByItsSpectrumLevel()
    {
        var white = new ColorRgba(1, 1, 1, 1);
        var parameters = new AudioFieldParameters(
            AudioFieldGeometry.SpectrumRibbon, AudioFieldSamplingMode.Spectrum,
            originX: 0.5, originY: 0.5, directionX: 1, directionY: 0, rotationRadians: 0,
            scale: 1, aspectRatio: 1, spatialCycles: 0, phaseOffset: 0, cyclesPerBeat: 0,
            propagationDirection: 1, reactivityAmount: 1, noiseWarpAmount: 0, noiseSpatialFrequency: 0,
            noiseSeed: 0, paletteCycles: 0, paletteOffset: 0, intensity: 1, saturation: 1,
            bandGridColumns: 1, palette: new ColorGradient(new[] { new ColorGradientStop(0, white) }));
        var input = new AudioVisualInput(
            0, 0, 0, Array.Empty<double>(), new[] { 0.0, 0.5, 1.0 }, Array.Empty<double>(),
            MusicalClockState.Unavailable, 0, 0);
        var pixels = new ColorRgba[5];

        AudioField.Render(5, 1, input, parameters, pixels);

        Assert.Equal(new[] { 0.0, 0.25, 0.5, 0.75, 1.0 }, Array.ConvertAll(pixels, pixel => Math.Round(pixel.Red, 9)));
        Assert.Equal(1.0, pixels[0].Alpha);
    }
}
