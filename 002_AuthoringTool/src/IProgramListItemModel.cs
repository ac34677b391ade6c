namespace AuthoringTool
{
    /// <summary>A program in the lists of the program group window.</summary>
    public interface IProgramListItemModel
    {
        string Name { get; }
    }

    /// <summary>A program group in the list of the program group window.</summary>
    public interface IProgramGroupListItemModel
    {
        string Name { get; }
    }

    /// <summary>The model of the program group window (ProgramGroupWindowModel).</summary>
    public interface IProgramGroupControlModel
    {
    }
}
