namespace AuthoringTool
{
    /// <summary>
    /// The scroll speed of a telop. Its number goes into the play list (0 there means unset).
    /// </summary>
    public enum TelopSpeed
    {
        Low = 1,
        Middle = 2,
        High = 3,
    }
}
