using System.IO;
using System.Linq;
using LSS.Data.Scenes.StripScene;
using Xunit;

namespace LSS4.Tests.LSS;

public class StripsLibraryTests
{
    // Job 3: the animation library's add-group and add-animation commands fill the library; its
    // export writes a library file, and importing that file appends its groups, renaming a group
    // whose name a group already held takes, and keeping the group's animations.
    [Fact]
    public void AddedGroupAndAnimationExportAndImportUnderARenamedGroup()
    {
        var context = new MainViewModel(ApplicationHost.GetInstance());
        context.Library.ClearGroups();
        new AddLibGroupAction("Fire").Execute(context);
        new AddLibraryAnimAction(0, new StripSceneEntry("Flicker", DigitalAnim.GenerateEmptyAnim())).Execute(context);
        string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".ini");
        try
        {
            new ExportLibraryFileAction(path).Execute(context);
            new ImportLibraryAction(path).Execute(context);

            Assert.Equal(new[] { "Fire", "Fire 2" }, context.Library.Groups.Select(g => g.Name));
            Assert.Equal("Flicker", Assert.Single(context.Library.Groups[1].Animations).Name);
        }
        finally
        {
            File.Delete(path);
            context.Library.ClearGroups();
        }
    }
}
