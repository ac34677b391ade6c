namespace AuthoringTool
{
    /// <summary>
    /// Marks a [Serializable] type that SerializationHelper.DeepCopy may clone.
    /// </summary>
    public interface IDeepCopieable
    {
    }
}
