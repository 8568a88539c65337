namespace GaldaRex.Model.Extensions
{
    /// <summary>
    /// Holds one wristband's printer commands as a single base64 string.
    /// </summary>
    public class Wristband
    {
        /// <summary>The printer commands of the wristband, base64 encoded.</summary>
        public string MergedContent { get; set; }
    }
}
