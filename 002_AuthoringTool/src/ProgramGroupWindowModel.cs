/*
 * Holds the state of the group-editing screen: the list of groups, the programs already in the
 * selected group, and the programs still available to add, narrowed by filter text. Selecting a
 * group rebuilds the grouped list from BaseProgramList by id and then rebuilds the available list;
 * changing the filter text or the base list, and each add or remove, rebuilds the available list
 * only. The available list is always the base list minus anything in the grouped list, matched by
 * program name and sorted by name. BaseProgramList must be assigned before a group is selected or
 * ClearSelection runs, because both enumerate it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;
using Garlatix;


namespace AuthoringTool
{
    /// <summary>
    /// 現在選択されているグループ情報、表示する番組のリストを保持、UIからの操作をそれぞれのクラスに通知する(プレゼンテーションモデル)
    /// </summary>
    public class ProgramGroupWindowModel : ViewModel, IProgramGroupControlModel
    {
        #region フィールド

        /// <summary>
        /// 必要な情報はすべて保持する
        /// <see cref="ProgramGroupList"/>
        /// <see cref="GroupedProgramList"/>
        /// <see cref="ProgramList"/>
        /// </summary>
        private IEnumerable<IProgramGroupListItemModel> _programGroupList;
        /// <summary>
        /// After construction this points at _groupedProgramCollection, while _programList is
        /// replaced by a new list on each UpdateProgramList.
        /// </summary>
        private IEnumerable<IProgramListItemModel> _groupedProgramList;
        private IEnumerable<IProgramListItemModel> _programList;

        /// <summary>
        /// 現在選択されているグループのインデックス
        /// </summary>
        private int _selectedGroupIndex;

        /// <summary>
        /// 現在選択されているグループのデータ
        /// </summary>
        private IProgramGroupListItemModel _selectedGroupItem;

        /// <summary>
        /// 番組リストの絞込みテキスト
        /// </summary>
        private string _filterText;

        /// <summary>
        /// 基本となる番組リスト
        /// </summary>
        private IEnumerable<ProgramItemModel> _baseProgramList;

        #endregion

        #region プロパティ

        /// <summary>
        /// ListBoxのViewがBindingするプロパティです。
        /// </summary>
        public IEnumerable<IProgramGroupListItemModel> ProgramGroupList
        {
            get { return _programGroupList; }
            set { SetValue(ref _programGroupList, value); }
        }

        /// <summary>
        /// ListBoxのViewがBindingするプロパティです。
        /// </summary>
        public IEnumerable<IProgramListItemModel> GroupedProgramList
        {
            get { return _groupedProgramList; }
            set { SetValue(ref _groupedProgramList, value); }
        }

        /// <summary>
        /// ListBoxのViewがBindingするプロパティです。
        /// </summary>
        public IEnumerable<IProgramListItemModel> ProgramList
        {
            get { return _programList; }
            set
            {
                // 読み取り専用のため使用しない
            }
        }

        /// <summary>
        /// SelectionChangedのViewがBindingするプロパティです。
        /// </summary>
        public int SelectedGroupIndex
        {
            get { return _selectedGroupIndex; }
            set { SetValue(ref _selectedGroupIndex, value); }
        }

        public string FilterText
        {
            get { return _filterText; }
            set
            {
                // プロパティが更新されたら番組リストを更新
                if (SetValue(ref _filterText, value))
                {
                    // Every accepted change rebuilds the available list from scratch; a null or
                    // empty filter shows every ungrouped program.
                    UpdateProgramList();
                }
            }
        }

        /// <summary>
        /// グループ追加・編集ボタンが押されたら、編集対象のグループデータを引数に ProgramEditCommand を発行する
        /// <see cref="ProgramEditCommand"/>
        /// </summary>
        public System.Windows.Input.ICommand EditButton { get; set; }

        /// <summary>
        /// 現在選択しているグループのデータ list<番組>
        /// </summary>
        public IProgramGroupListItemModel SelectedGroupItem
        {
            get { return _selectedGroupItem; }
            set
            {
                // 選択しているグループが変更された時は<追加済み番組リスト>を更新
                if (SetValue(ref _selectedGroupItem, value))
                {
                    // A rebuild first clears every program's IsSelected flag, then refills the
                    // grouped list, then refreshes the available list.
                    UpdateGroupedProgramList();
                }
            }
        }

        public IEnumerable<ProgramItemModel> BaseProgramList
        {
            get { return _baseProgramList; }
            set
            {
                // 新しく登録された場合は<リスト表示する番組>が変わるため、マージする
                // <追加済み番組リスト>は直接UI側に通ずるため自動で更新される
                // 値が変わったら番組リスト(画面右側)を更新する
                if (SetValue(ref _baseProgramList, value))
                {
                    // Only the available list is rebuilt here; the grouped list keeps its current
                    // items until the selected group changes.
                    UpdateProgramList();
                }
            }
        }

        #endregion

        #region パブリックメソッド

        public ProgramGroupWindowModel()
        {
            // -1 stands for no selected group, the same value RemoveProgramGroup falls back to.
            SelectedGroupIndex = -1;

            _groupedProgramCollection = new ObservableCollection<IProgramListItemModel>();
            GroupedProgramList = _groupedProgramCollection;

            _groupCollection = new ObservableCollection<IProgramGroupListItemModel>();
            ProgramGroupList = _groupCollection;
        }

        #endregion


        #region プライベートメソッド

        /// <summary>
        /// グループの選択が変更した際に呼ばれるメソッド
        /// <see cref="SelectedGroupIndex"/>
        /// </summary>
        private void UpdateGroupedProgramList()
        {
            // グループが変わる際は、選択している番組をクリアする
            ClearSelection();

            // 表示操作の更新を先にする
            _groupedProgramCollection.Clear();

            // グループが選択されていない場合は何もしない
            var group = SelectedGroupItem as ProgramGroupItemModel;

            // 現在表示している：追加済みリストを更新する
            if (group == null)
            {
                // 選択できる番組リストの更新
                UpdateProgramList();
                // Reached for null and for any selection that is not a ProgramGroupItemModel,
                // leaving the grouped list empty.
                return;
            }

            // Walking the base list in name order makes the grouped list start out sorted;
            // programs added later by AddProgram are appended at the end instead.
            foreach (var program in BaseProgramList.OrderBy(item => item.Name))
            {
                // Membership is decided by program id here, while the exclusion in
                // UpdateProgramList matches by name.
                if (group.ProgramList.Contains(program.SourceProgram.Id))
                {
                    // グループ追加
                    _groupedProgramCollection.Add(program);
                }
            }

            // 選択できる番組リストの更新
            UpdateProgramList();
        }

        /// <summary>
        /// 新しく登録された番組（または、編集された番組が追加の対象になる場合）があったら呼ばれる
        /// </summary>
        private void UpdateProgramList()
        {
            // 現在表示中の番組と、検索条件（絞込み表示）で、新しくリストを生成する
            _programList = _baseProgramList
                .Where(model =>
                {
                    // 文字列検索条件
                    if (string.IsNullOrEmpty(_filterText)) return true;

                    // The substring match is ordinal and case-sensitive: with filter "s", "News"
                    // and "Sports" pass but "Drama" does not; if "News" is already grouped, the
                    // next Where drops it through the name-based Equals, leaving only "Sports".
                    return model.Name.Contains(_filterText);
                })
                .Where(item =>
                {
                    // すでにグループに追加しているかどうか
                    return !GroupedProgramList.Contains(item);
                })
                .OrderBy(item => item.Name)
                .ToList();

            // これでないと表示更新されない
            OnPropertyChanged("ProgramList");
        }

        /// <summary>
        /// Program追加ボタンが押されたら呼ばれる
        /// </summary>
        public void AddProgram(IProgramListItemModel program)
        {
            // <追加済み番組リスト>に追加する
            _groupedProgramCollection.Add(program);

            // 選択できる番組リストの更新
            UpdateProgramList();
        }

        /// <summary>
        /// Program削除ボタンが押されたら呼ばれる
        /// </summary>
        public void RemoveProgram(IProgramListItemModel program)
        {
            // <追加済み番組リスト>から削除
            _groupedProgramCollection.Remove(program);

            // 選択できる番組リストの更新
            UpdateProgramList();
        }

        /// <summary>
        /// <グループリスト> に１つ追加された時に呼ばれる
        /// </summary>
        public void AddProgramGroup(IProgramGroupListItemModel group)
        {
            // Groups appear in insertion order; no sorting or duplicate check is done.
            _groupCollection.Add(group);
        }

        /// <summary>
        /// <グループリスト> に１つ削除された時に呼ばれる
        /// </summary>
        public void RemoveProgramGroup(IProgramGroupListItemModel group)
        {
            // 現在追加中のプログラムを変更しようとしている
            // 先にインデックスを保持しておく
            var index = -1;
            // Both operands are interface-typed, so this is a reference comparison.
            if (SelectedGroupItem == group)
            {
                index = SelectedGroupIndex;
            }

            // The index is then clamped: with three groups and the last (index 2) selected and
            // removed, 2 is not below the new count 2, so index 1 is selected; removing the only
            // group gives -1, and removing an unselected group leaves -1, clearing the selection.
            _groupCollection.Remove(group);

            // 削除操作で現在表示中のインデックスに変更が入る（削除したのが末尾の場合は現在のインデックス数を超えるから、超えないように検査する）
            SelectedGroupIndex = index < _groupCollection.Count ? index : _groupCollection.Count - 1;
        }

        /// <summary>
        /// プログラムの選択をクリアする
        /// </summary>
        public void ClearSelection()
        {
            // 選択状態管理の解除
            System.Threading.Tasks.Parallel.ForEach(_baseProgramList, device => { device.IsSelected = false; });
        }

        /// <summary>
        /// If no group is selected the saved value is -1, so both assignments set -1.
        /// </summary>
        public void UpdateSelectedGroup()
        {
            // オーサリング上でのグループ表記を変えた時に使用する
            // IProgramGroupListItemModel は静的リストのため、UpdateSelectedGroup() → OnPropertyChanged("SelectedGroupItem")
            // でAuthoringTool.xaml の<ListView x:Name="GroupList" SelectionChanged="GroupList_SelectionChanged">関数が発せられない。
            // なので、「SelectedGroupIndex = -1」にして、無理やり更新操作を加えている
            var index = _selectedGroupIndex;
            SelectedGroupIndex = -1;
            SelectedGroupIndex = index;
        }

        #endregion

        #region インスタンス変数

        /// <summary>
        /// The constructor exposes these same instances through GroupedProgramList and
        /// ProgramGroupList; the add and remove methods edit them directly, so views learn of
        /// changes through collection notices rather than property notices.
        /// </summary>
        ObservableCollection<IProgramListItemModel> _groupedProgramCollection;
        ObservableCollection<IProgramGroupListItemModel> _groupCollection;

        #endregion

    }

}
