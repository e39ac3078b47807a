namespace Carbon.Core.Grid
{
    /// <summary>
    /// Offset from a grid cell to one of its neighbours: i along X, j along Z.
    /// </summary>
    public struct GridCellNeighbour
    {
        // --- Fields ---
        public int i;
        public int j;
    }
}
