namespace FenbeRa.SystemUtils
{
    /// <summary>
    /// Miscellaneous functions
    /// </summary>
    public class Miscellaneous
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public Miscellaneous()
        {
        }
    }
}
