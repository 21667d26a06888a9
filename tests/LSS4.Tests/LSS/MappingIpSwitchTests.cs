using Avalonia.Headless.XUnit;
using LSS.GUI.Mapping;
using Xunit;

namespace LSS4.Tests.LSS;

public class MappingIpSwitchTests
{
    // The controller's IP field sets the address's last byte with eight switches: each flips its
    // own bit (switch 1 the lowest, switch 8 the highest) and tells the field.
    [AvaloniaFact]
    public void EachSwitchFlipsItsBitOfTheLastByteAndTellsTheField()
    {
        var switches = new IpAddressSwitchUC { Value = 0b1000_0001 };
        int changes = 0;
        switches.Changed += (_, _) => changes++;

        switches.spin8_OnClick(switches, null!);
        Assert.Equal(1, switches.Value);
        switches.spin3_OnClick(switches, null!);
        Assert.Equal(5, switches.Value);
        switches.spin1_OnClick(switches, null!);
        Assert.Equal(4, switches.Value);
        Assert.Equal(3, changes);
    }
}
