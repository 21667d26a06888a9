using Avalonia.Headless.XUnit;
using Avalonia.Markup.Xaml.Styling;
using System.Linq;
using Xunit;

namespace LSS4.Tests.LSS;

// Job 4 of the start: the new design (--new-gui, or the useNewDesign setting, which App reads the
// same way) makes App.Initialize take the new design's global styles, which load.
[Collection("ApplicationHost")]
public class StartNewDesignTests
{
    [AvaloniaFact]
    public void TheNewDesignsStylesLoadWhenTheAppIsInitialized()
    {
        ApplicationHost.GetInstance().StartSubsystems();
        var context = ApplicationHost.GetInstance().Context;
        bool before = context.UseNewDesign;
        context.UseNewDesign = true;
        try
        {
            var app = new global::LSS.App();
            app.Initialize();
            var include = app.Styles.OfType<StyleInclude>().Single(s => s.Source!.AbsolutePath.EndsWith("GlobalStyles.axaml"));
            Assert.NotNull(include.Loaded);
        }
        finally
        {
            context.UseNewDesign = before;
        }
    }
}
