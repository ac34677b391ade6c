/*
 * Declares an empty presenter class that holds no state and has only a parameterless constructor.
 */
namespace AuthoringTool
{
    public class MultiDisplayControlPresenter
    {
        public MultiDisplayControlPresenter()
        {
        }
    }
}
