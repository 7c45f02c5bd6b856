namespace com.syrorel.util
{
    public static class GridExtension
    {
        /// <summary>
        /// Grid cells in one metre (one world unit).
        /// </summary>
        public const float GridCellsPerMetre = 1f;

        /// <summary>
        /// Metres to grid cells.
        /// </summary>
        public static float MToGridCell(this float metre) => metre * GridCellsPerMetre;
    }
}
