// Stand-in for the Art-Net licence server that activates this computer's Art-Net universes: no
// such server can be had, so every key is refused and the computer stays unactivated; the
// licence level (AppState) and its universe limit stay as they are.
namespace LS3.Sys
{
    public static class Utils
    {
        public static class LicenseSystem
        {
            /// <summary>
            /// The profile the server knows this computer by.
            /// </summary>
            public static string Profile() => System.Environment.MachineName;
        }

        public static class ArtNetLicenseSystem
        {
            /// <summary>
            /// Registers an activation key: refused.
            /// </summary>
            public static bool Register(string key) => false;

            /// <summary>
            /// Deactivates the computer of the profile: refused, as it was never activated.
            /// </summary>
            public static bool DeActivate(string profile) => false;
        }
    }
}
