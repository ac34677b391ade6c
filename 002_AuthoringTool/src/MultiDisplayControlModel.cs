/*
 * An empty view model deriving from ViewModel, with no state or behaviour.
 */
using Garlatix;

namespace AuthoringTool
{
    class MultiDisplayControlModel : ViewModel
    {
        public MultiDisplayControlModel()
        {
        }
    }
}
