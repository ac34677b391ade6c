namespace AuthoringTool
{
    /// <summary>
    /// An item of an AutoIncrementCollection: the collection gives it an Id when it is inserted
    /// without one (Id 0 or less) and finds it by that Id.
    /// </summary>
    public interface IIdentifiable
    {
        long Id { get; set; }
    }
}
