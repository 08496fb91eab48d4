namespace GarroRen.Models
{
    public enum LayoutSizeMode
    {
        /// <summary>
        /// Being zero, AutoFromSheet is the default for any unassigned LayoutSizeMode.
        /// </summary>
        AutoFromSheet = 0,
        FixedPaper = 1
    }
}
