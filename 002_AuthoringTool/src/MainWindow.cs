/*
 * Wraps program-group and program records as list items for the authoring screens. The group item
 * passes its name and id list straight through to the wrapped ProgramGroup and raises a change
 * notice when the name changes. The program item exposes a read-only name and play time plus a
 * selection flag, and defines equality by name, so collections and LINQ treat two items with the
 * same name as the same program.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Garlatix;

namespace AuthoringTool
{
    /// <summary>
    /// リストボックスのアイテム
    /// </summary>
    public class ProgramGroupItemModel : ViewModel, IProgramGroupListItemModel
    {
        public string Name
        {
            get { return SourceGroup.Name; }
            set
            {
                // The rename is written into the wrapped group itself, so every holder of that
                // ProgramGroup sees the new name; assigning the current name raises no notice.
                if (SourceGroup.Name != value)
                {
                    SourceGroup.Name = value;
                    // Viewに通知する
                    this.OnPropertyChanged("Name");
                }
            }
        }

        public List<long> ProgramList
        {
            get
            {
                // Returns the group's own list object, so adding or removing ids through it
                // changes the group directly.
                return SourceGroup.GroupList;
            }
        }

        /// <summary>
        /// 現在このクラスが持っているデータ
        /// </summary>
        public ProgramGroup SourceGroup { get; private set; }

        public ProgramGroupItemModel(ProgramGroup group)
        {
            SourceGroup = group;
        }
    }

    /// <summary>
    /// リストボックスのアイテム
    /// </summary>
    public class ProgramItemModel : ViewModel, IProgramListItemModel
    {
        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetValue(ref _isSelected, value); }
        }

        public string Name
        {
            get { return SourceProgram.Name; }
        }

        public TimeSpan MaxPlayTime
        {
            get { return SourceProgram.MaxPlayTime; }
        }

        /// <summary>
        /// 現在このクラスが持っているデータ
        /// </summary>
        public Program SourceProgram { get; private set; }

        public ProgramItemModel(Program program)
        {
            SourceProgram = program;
        }

        public override bool Equals(object obj)
        {
            // オブジェクトが実装されているインターフェースが同じか to as でcheck
            var other = obj as IProgramListItemModel;
            if (other == null) return false;

            // string.Compare is culture-sensitive and case-sensitive, and two null names compare
            // as equal.
            return string.Compare(Name, other.Name) == 0;
        }

        public override int GetHashCode()
        {
            // The hash follows the name under the current culture, matching Equals.
            return Name == null ? 0 : StringComparer.CurrentCulture.GetHashCode(Name);
        }

        /// <summary>
        /// This overload is chosen only when the left operand's static type is ProgramItemModel;
        /// comparing two interface-typed values stays a reference comparison.
        /// </summary>
        public static bool operator ==(ProgramItemModel source, IProgramListItemModel target)
        {
            // A null operand is equal only to another null.
            if (ReferenceEquals(source, null) || ReferenceEquals(target, null)) return ReferenceEquals(source, target);
            return string.Compare(source.Name, target.Name) == 0;
        }

        public static bool operator !=(ProgramItemModel source, IProgramListItemModel target)
        {
            if (ReferenceEquals(source, null) || ReferenceEquals(target, null)) return !ReferenceEquals(source, target);
            return string.Compare(source.Name, target.Name) != 0;
        }
    }
}
