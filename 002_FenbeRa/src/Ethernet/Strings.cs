namespace FenbeRa.Ethernet;

/// <summary>
/// The texts NetworkAdapters uses (netsh script parts, WMI names, file names) are not in the first
/// commit. Each member gives a placeholder made from its own name, not the missing text.
/// </summary>
internal static class Strings
{
    public static string AdminMode => nameof(AdminMode);
    public static string cmdExecutable => nameof(cmdExecutable);
    public static string cmdScriptArg => nameof(cmdScriptArg);
    public static string fileName => nameof(fileName);
    public static string netshExecutable => nameof(netshExecutable);
    public static string netshFile => nameof(netshFile);
    public static string scrAdapterName => nameof(scrAdapterName);
    public static string scrAdapterNewName => nameof(scrAdapterNewName);
    public static string scrAdapterSubnetArgs => nameof(scrAdapterSubnetArgs);
    public static string scrAddressFamilyArgs => nameof(scrAddressFamilyArgs);
    public static string scrClearAdapter => nameof(scrClearAdapter);
    public static string scrDNSServers => nameof(scrDNSServers);
    public static string scrDefaultGatewayIds => nameof(scrDefaultGatewayIds);
    public static string scrDescription => nameof(scrDescription);
    public static string scrGatewayArgs => nameof(scrGatewayArgs);
    public static string scrGatewayFirstDnsArgs => nameof(scrGatewayFirstDnsArgs);
    public static string scrGatewaySecondDnsArgs => nameof(scrGatewaySecondDnsArgs);
    public static string scrGatewaySecondDnsNewStaticArgs => nameof(scrGatewaySecondDnsNewStaticArgs);
    public static string scrGatewayStaticArgs => nameof(scrGatewayStaticArgs);
    public static string scrIPAddress => nameof(scrIPAddress);
    public static string scrIPEnabled => nameof(scrIPEnabled);
    public static string scrNetworkAdapters => nameof(scrNetworkAdapters);
    public static string scrReturnVal => nameof(scrReturnVal);
    public static string scrSTaticArgs => nameof(scrSTaticArgs);
    public static string scrSetAddress => nameof(scrSetAddress);
    public static string scrSetAddressArgs => nameof(scrSetAddressArgs);
    public static string scrSetStatic => nameof(scrSetStatic);
    public static string scrSubnet => nameof(scrSubnet);
    public static string scrSubnetMask => nameof(scrSubnetMask);
}
