using Garlatix;
using System.Collections.Generic;
using System.Linq;

namespace AuthoringTool
{
    /// <summary>
    /// The program list of a window or dialog, narrowed to the chosen program group: the base of
    /// the models whose programs are dragged onto a table or keys, or chosen for an interrupt.
    /// </summary>
    public abstract class ProgramListModel : ViewModel
    {
        private List<Program> _programListBase;
        private IEnumerable<ProgramGroup> _programGroupList;
        private int _programGroupSelectedIndex = -1;

        /// <summary>
        /// Every program offered; ProgramList is the part of them in the chosen group.
        /// </summary>
        public List<Program> ProgramListBase
        {
            get { return _programListBase; }
            set
            {
                if (SetValue(ref _programListBase, value))
                {
                    OnPropertyChanged(nameof(ProgramList));
                }
            }
        }

        public IEnumerable<ProgramGroup> ProgramGroupList
        {
            get { return _programGroupList; }
            set
            {
                if (SetValue(ref _programGroupList, value))
                {
                    OnPropertyChanged(nameof(ProgramList));
                }
            }
        }

        /// <summary>
        /// Index 0 is the show-all entry.
        /// </summary>
        public int ProgramGroupSelectedIndex
        {
            get { return _programGroupSelectedIndex; }
            set
            {
                if (SetValue(ref _programGroupSelectedIndex, value))
                {
                    OnPropertyChanged(nameof(ProgramList));
                }
            }
        }

        public IEnumerable<Program> ProgramList
        {
            get
            {
                var group = ProgramGroupSelectedIndex > 0 ? ProgramGroupList?.ElementAtOrDefault(ProgramGroupSelectedIndex) : null;
                return group == null ? ProgramListBase : ProgramListBase?.Where(program => group.GroupList.Contains(program.Id)).ToList();
            }
        }
    }
}
