using System.Collections.Generic;
using LSS.Data.Scenes.VideoScenes.ImageGenerators.Helpers;
using Xunit;

namespace LSS4.Tests.LSS;

public class LooseDLFontFallbackTests
{
    // A text element splits its text into runs, one per font (IGText's step before drawing): the
    // chosen font keeps the Latin letters, and Cyrillic letters fall back to the first installed
    // font of the Cyrillic list, since the chosen one is not on it.
    [Fact]
    public void CyrillicLettersFallBackToAnInstalledCyrillicFont()
    {
        var installed = new List<IGTextFontFamily> { new("Impact"), new("Verdana"), new("Arial") };

        List<TextFontSelection> runs = FontFallback.SplitIntoFontRuns("Ab Жж", "Impact", installed);

        Assert.Equal(2, runs.Count);
        Assert.Equal("Ab ", runs[0].FontName);
        Assert.Equal("Impact", runs[0].FontFamily?.Name);
        Assert.Equal("Жж", runs[1].FontName);
        Assert.Equal("Arial", runs[1].FontFamily?.Name);
    }
}
