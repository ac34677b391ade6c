using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using AuthoringTool.Properties;

namespace AuthoringTool
{
    /// <summary>Why contents were not added to a layer.</summary>
    public enum AddContentStatusCode
    {
        /// <summary>Split videos cannot go into a multi-layer program.</summary>
        MultiLayer_CropedContentError,
        /// <summary>Another layer already plays the program's videos.</summary>
        ExistsVideoLayer,
        /// <summary>Two other layers already play the program's web contents.</summary>
        ExistsHtmlLayer,
    }

    /// <summary>One error of adding contents, with the layers it names.</summary>
    public class AddContentStatus
    {
        public AddContentStatusCode Code { get; private set; }

        public long[] LayerIds { get; private set; }

        public AddContentStatus(AddContentStatusCode code, params long[] layerIds)
        {
            Code = code;
            LayerIds = layerIds;
        }

        public string GetMessage()
        {
            switch (Code)
            {
                case AddContentStatusCode.ExistsVideoLayer:
                    return string.Format(Resources.Msg_AddContent_ExistsVideoLayer, LayerIds.FirstOrDefault());
                case AddContentStatusCode.ExistsHtmlLayer:
                    return string.Format(Resources.Msg_AddContent_ExistsHtmlLayer, string.Join(", ", LayerIds));
                default:
                    return Resources.Msg_AddContent_CropedContentError;
            }
        }
    }

    /// <summary>The errors of one addition of contents, shown together.</summary>
    public class AddContentStatusCollection : Collection<AddContentStatus>
    {
        public void ShowAllErrors(Window owner)
        {
            if (Count > 0)
            {
                MessageBoxHelper.ShowWarning(owner, string.Join("\n", this.Select(status => status.GetMessage())));
            }
        }
    }
}
