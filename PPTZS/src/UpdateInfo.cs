namespace PPTZS
{
    /// <summary>What the update server lists; an empty AppUrl means there is no update.</summary>
    public class UpdateInfo
    {
        public string Version { get; set; } = string.Empty;
        public string Detail { get; set; } = string.Empty;
        public string AppUrl { get; set; } = string.Empty;
        public bool isAuto { get; set; }
    }
}
