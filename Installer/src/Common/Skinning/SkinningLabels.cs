namespace Common.Skinning
{
    public class SkinningLabels
    {
        /// <summary>
        /// True where there is no OEM ini.
        /// </summary>
        public bool IsDefault { get; set; }

        public string ProductName { get; set; }

        public string UpdateName { get; set; }
    }
}
