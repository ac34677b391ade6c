/*
 * Schedules content files on eight numbered layers and one audio layer along a vertical time axis
 * of up to 86400 seconds. The view model holds nine layer slots and follows the selected layer of
 * a ProgramModel through its PropertyChanged events. It republishes derived values such as the
 * layer name, the content list and the play times. The presenter owns that view model and handles
 * its ProgramPlayTimeChanged and LayersPropertyChanged delegates. From the current scale it fills
 * the layer slots, builds the time-axis labels and places the play-time border. ProgramChanged and
 * UpdateBorderTop do nothing until ProgramModel is set, and SecondPerPx stays 0 until ScaleUpdated
 * runs.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

#endregion

namespace AuthoringTool
{
  #region ContentScheduleTotalTimeConverter

  /// <summary>
  /// Turns a nullable count of seconds into the total-time label; null gives an empty string, and
  /// 3725 becomes the TimeSpan 01:02:05 passed to the resource format.
  /// </summary>
  public class ContentScheduleTotalTimeConverter : System.Windows.Data.IValueConverter
  {
    #region IValueConverter members

    public object Convert( object value, Type targetType, object parameter , System.Globalization.CultureInfo culture )
    {
      int? seconds = ( int? )value;
      if( seconds.HasValue == false )
        return string.Empty;

      return string.Format( Properties.Resources.Label_TotalTimeSpan, TimeSpan.FromSeconds( seconds.Value ) );
    }

    public object ConvertBack( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
    {
      // One-way binding only.
      throw new NotSupportedException();
    }

    #endregion
  }

  /// <summary>
  /// Gives the minimum length for the content type of the bound item; the value must be a non-null
  /// ContentFileModel or the property access throws.
  /// </summary>
  public class ContentScheduleMinValueConverter : System.Windows.Data.IValueConverter
  {
    #region IValueConverter members

    public object Convert( object value , Type targetType , object parameter , System.Globalization.CultureInfo culture )
    {
      ContentFileModel contentFileModel = ( ContentFileModel )value;
      return SourceFile.GetMinLength( contentFileModel.ContentType );
    }

    public object ConvertBack( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture )
    {
      throw new NotSupportedException();
    }

    #endregion
  }

  #endregion

  #region ContentsScheduleDialogModel

  public class ContentsScheduleDialogModel : Garlatix.ViewModel
  {
    /// <summary>
    /// 24 × 3600 seconds; this bounds the time axis, the initial control height and MaxPlayTime.
    /// </summary>
    public const int MAX_TIME = 86400;

    /// <summary>
    /// A fresh copy of the selected layer's list on each refresh, so the reference-comparing setter
    /// always sees a change.
    /// </summary>
    private List<ContentFileModel> _contetList;

    private Garlatix.RelayCommand _ContentButton;
    private ProgramModel _programModel;
    private List<string> _timeLineStrings;
    private double _controlHeight;
    private double _timeBorderTop;
    private int _timeTableRowHeight;
    private int _maxPlayTime;
    /// <summary>
    /// Backs SecondPerPx.
    /// </summary>
    private int _rowHeight;

    public Garlatix.RelayCommand ContentButton
    {
      get { return _ContentButton; }
      set { _ContentButton = value; }
    }

    /// <summary>
    /// Nine slots: indices 0–7 hold the layers with ids 1–8 and index 8 holds the audio layer.
    /// </summary>
    public LayerModel[] LayerModels { get; private set; }

    /// <summary>
    /// Public delegate fields, raised with null sender and data; the presenter handles both.
    /// </summary>
    public EventHandler<object> ProgramPlayTimeChanged;
    public EventHandler<object> LayersPropertyChanged;

    public LayerModel SelectedLayerModel
    {
      get
      {
        // Read from ProgramModel on every access, so bindings update only when a change
        // notification for it is raised.
        return this.ProgramModel?.GetSelectedLayer();
      }
    }

    public ContentFileModel[] SelectedContentFileModels
    {
      get
      {
        return this.SelectedLayerModel?.GetSelectedContents();
      }
    }

    /// <summary>
    /// Null when no layer is selected or nothing is selected in it.
    /// </summary>
    public ContentFileModel SelectedContentFileModel
    {
      get
      {
        LayerModel layerModel = this.SelectedLayerModel;
        if (layerModel == null)
          return null;

        return layerModel.GetSelectedContents().FirstOrDefault();
      }
    }

    public string LayerName { get; set; }

    public int? LayerPlayTime
    {
      get
      {
        // Null when no layer is selected, which the total-time converter shows as an empty string.
        return this.SelectedLayerModel?.Layer.GetTotalPlayTime();
      }
    }

    public int Scale { get; set; }

    public ProgramModel ProgramModel
    {
      get
      {
        return _programModel;
      }
      set
      {
        // Detaches from the old program so it stops driving this view model, then refreshes
        // everything that depends on the selected layer.
        if( _programModel != value )
        {
          if( _programModel != null )
            _programModel.PropertyChanged -= ProgramModel_PropertyChanged;

          _programModel = value;
          if( _programModel != null )
            _programModel.PropertyChanged += ProgramModel_PropertyChanged;

          OnPropertyChanged( nameof( ProgramModel ) );

          LayerSelectionChanged();
        }
      }
    }

    public int ProgramPlayTime
    {
      get
      {
        if( this.ProgramModel != null )
          return ( int )this.ProgramModel.PlayTime.TotalSeconds;
        else
          return 0;
      }
    }

    /// <summary>
    /// Used as a pixel factor per second: ControlHeight is MAX_TIME times this value and
    /// TimeBorderTop is seconds times it.
    /// </summary>
    public int SecondPerPx
    {
      get { return _rowHeight; }
      set
      {
        if( _rowHeight != value )
        {
          _rowHeight = value;
          OnPropertyChanged( nameof( SecondPerPx ) );
        }
      }
    }

    public int MaxPlayTime
    {
      get
      {
        return _maxPlayTime;
      }
      set
      {
        if( _maxPlayTime != value )
        {
          _maxPlayTime = value;
          OnPropertyChanged( nameof( MaxPlayTime ) );
        }
      }
    }

    /// <summary>
    /// Layer1–Layer8 map to slots 0–7, and each raises its own name so every layer binds on its
    /// own.
    /// </summary>
    public LayerModel Layer1
    {
      get
      {
        return this.LayerModels[0];
      }
      set
      {
        if( this.LayerModels[0] != value )
        {
          this.LayerModels[0] = value;
          OnPropertyChanged( nameof( Layer1 ) );
        }
      }
    }

    public LayerModel Layer2
    {
      get
      {
        return this.LayerModels[1];
      }
      set
      {
        if( this.LayerModels[1] != value )
        {
          this.LayerModels[1] = value;
          OnPropertyChanged( nameof( Layer2 ) );
        }
      }
    }

    public LayerModel Layer3
    {
      get
      {
        return this.LayerModels[2];
      }
      set
      {
        if( this.LayerModels[2] != value )
        {
          this.LayerModels[2] = value;
          OnPropertyChanged( nameof( Layer3 ) );
        }
      }
    }

    public LayerModel Layer4
    {
      get
      {
        return this.LayerModels[3];
      }
      set
      {
        if( this.LayerModels[3] != value )
        {
          this.LayerModels[3] = value;
          OnPropertyChanged( nameof( Layer4 ) );
        }
      }
    }

    public LayerModel Layer5
    {
      get
      {
        return this.LayerModels[4];
      }
      set
      {
        if( this.LayerModels[4] != value )
        {
          this.LayerModels[4] = value;
          OnPropertyChanged( nameof( Layer5 ) );
        }
      }
    }

    public LayerModel Layer6
    {
      get
      {
        return this.LayerModels[5];
      }
      set
      {
        if( this.LayerModels[5] != value )
        {
          this.LayerModels[5] = value;
          OnPropertyChanged( nameof( Layer6 ) );
        }
      }
    }

    public LayerModel Layer7
    {
      get
      {
        return this.LayerModels[6];
      }
      set
      {
        if( this.LayerModels[6] != value )
        {
          this.LayerModels[6] = value;
          OnPropertyChanged( nameof( Layer7 ) );
        }
      }
    }

    public LayerModel Layer8
    {
      get
      {
        return this.LayerModels[7];
      }
      set
      {
        if( this.LayerModels[7] != value )
        {
          this.LayerModels[7] = value;
          OnPropertyChanged( nameof( Layer8 ) );
        }
      }
    }

    public LayerModel AudioLayer
    {
      get
      {
        return this.LayerModels[8];
      }
      set
      {
        if( this.LayerModels[8] != value )
        {
          this.LayerModels[8] = value;
          OnPropertyChanged( nameof( AudioLayer ) );
        }
      }
    }

    public int PlayTimeLineRowHeight
    {
      get
      {
        return _timeTableRowHeight;
      }
      set
      {
        if( _timeTableRowHeight != value )
        {
          _timeTableRowHeight = value;
          OnPropertyChanged( nameof( PlayTimeLineRowHeight ) );
        }
      }
    }

    public double ControlHeight
    {
      get
      {
        return _controlHeight;
      }
      set
      {
        if( _controlHeight != value )
        {
          _controlHeight = value;
          OnPropertyChanged( nameof( ControlHeight ) );
        }
      }
    }

    public double TimeBorderTop
    {
      get
      {
        return _timeBorderTop;
      }
      set
      {
        if( _timeBorderTop != value )
        {
          _timeBorderTop = value;
          OnPropertyChanged( nameof( TimeBorderTop ) );
        }
      }
    }

    public List<string> TimeLineStrings
    {
      get
      {
        return _timeLineStrings;
      }
      set
      {
        if( _timeLineStrings != value )
        {
          _timeLineStrings = value;
          OnPropertyChanged( nameof( TimeLineStrings ) );
        }
      }
    }

    public List<ContentFileModel> ContentList
    {
      get
      {
        return _contetList;
      }
      set
      {
        if( _contetList != value )
        {
          _contetList = value;
          OnPropertyChanged( nameof( ContentList ) );
        }
      }
    }

    public ContentsScheduleDialogModel()
    {
      this.LayerModels = new LayerModel[9];
      // Each setter compares against the null already in the array, so these assignments raise no
      // notifications.
      this.Layer1 = null;
      this.Layer2 = null;
      this.Layer3 = null;
      this.Layer4 = null;
      this.Layer5 = null;
      this.Layer6 = null;
      this.Layer7 = null;
      this.Layer8 = null;

      // 86400 px matches 1 px per second, the default scale level, until ScaleUpdated sets the
      // real height.
      this.ControlHeight = MAX_TIME;
    }

    /// <summary>
    /// Allows the content to grow until the layer fills the day. Its own time is taken back out of
    /// the layer total: with a total of 3600 and cf at 600, the others use 3000, so the maximum is
    /// 86400 − 3000 = 83400.
    /// </summary>
    public void SetContentFileMaxPlayTime( ContentFileModel cf )
    {
      if( this.SelectedLayerModel == null )
      {
        this.MaxPlayTime = 0;
        return;
      }

      int total = this.SelectedLayerModel.Layer.GetTotalPlayTime();
      this.MaxPlayTime = MAX_TIME - ( total - cf.ContentFile.PlayTime );
    }

    private void SetLayerName()
    {
      if( this.SelectedLayerModel == null )
      {
        this.LayerName = string.Empty;
      }
      else if( this.SelectedLayerModel.Id == LayerManager.AUDIOLAYER_ID )
      {
        this.LayerName = Properties.Resources.AudioLayer;
      }
      else
      {
        // Id 3 gives the Layer resource text followed by "3".
        this.LayerName = $"{Properties.Resources.Layer}{this.SelectedLayerModel.Id}";
      }

      // LayerName is an auto-property, so the notification has to be raised here.
      OnPropertyChanged( nameof( LayerName ) );
    }

    private void SetContentList()
    {
      ContentList = this.SelectedLayerModel?.ContentFileModelList.ToList();
    }

    /// <summary>
    /// SelectedLayerModel and LayerPlayTime are computed, so they are refreshed by notification
    /// rather than by assignment.
    /// </summary>
    private void LayerSelectionChanged()
    {
      OnPropertyChanged( nameof( SelectedLayerModel ) );
      OnPropertyChanged( nameof( LayerPlayTime ) );
      SetContentList();
      SetLayerName();
    }

    /// <summary>
    /// Lets the presenter make bindings re-read the computed ProgramPlayTime.
    /// </summary>
    public void ThrowProgramPlayTimePropertyChanged()
    {
      OnPropertyChanged( nameof( ProgramPlayTime ) );
    }

    /// <summary>
    /// One name can match several branches. LayersProperty raises LayersPropertyChanged and also
    /// the play-time updates. ContentNumProperty refreshes both the content list and the play
    /// times.
    /// </summary>
    private void ProgramModel_PropertyChanged( object sender, System.ComponentModel.PropertyChangedEventArgs e )
    {
      string propertyName = e.PropertyName;

      if( string.Compare( propertyName, ProgramModel.LayersProperty ) == 0 )
      {
        LayersPropertyChanged?.Invoke( null, null );
      }

      if( string.Compare( propertyName, ProgramModel.LayerSelectionProperty ) == 0 )
      {
        this.LayerSelectionChanged();
      }

      if( string.Compare( propertyName, LayerModel.ContentOrderProperty ) == 0 || string.Compare( propertyName, LayerModel.ContentNumProperty ) == 0 )
      {
        SetContentList();
      }

      if( string.Compare( propertyName, ProgramModel.LayersProperty ) == 0 ||
          string.Compare( propertyName, LayerModel.ContentNumProperty ) == 0 ||
          string.Compare( propertyName, LayerModel.ContentPlayTimeProperty ) == 0 )
      {
        ProgramPlayTimeChanged?.Invoke( null, null );
        OnPropertyChanged( nameof( LayerPlayTime ) );
      }
    }
  }

  #endregion

  public class ContentsScheduleDialogPresenter
  {
    /// <summary>
    /// Raised by SetPlayTimeLine with null sender and the list of label strings as data.
    /// </summary>
    public EventHandler<object> UpdateTimeTable;

    private int MAX_TIME { get { return ContentsScheduleDialogModel.MAX_TIME; } }

    private System.Windows.Window Owner { get; set; }
    public ContentsScheduleDialogModel ViewModel { get; private set; }

    public ContentsScheduleDialogPresenter( Window owner )
    {
      this.Owner = owner;
      this.ViewModel = new ContentsScheduleDialogModel();
      // The command parameter names the action: "Prev", "Next" or "Remove".
      this.ViewModel.ContentButton = new Garlatix.RelayCommand( ContentButtonClick, CanContentButtonClick );
      ViewModel.ProgramPlayTimeChanged += OnProgramPlaytimeChanged;
      ViewModel.LayersPropertyChanged += OnLayersPropertyChanged;
    }

    /// <summary>
    /// Assigns the audio slot, then slots for ids 1 to 8; ids the program lacks get null, so layers
    /// no longer present are cleared.
    /// </summary>
    private void ReloadLayers()
    {
      if( this.ViewModel.ProgramModel == null )
        return;

      this.ViewModel.AudioLayer = this.ViewModel.ProgramModel.GetAudioLayer();

      for( int i=1; i<9; i++ )
      {
        LayerAdded( i );
      }
    }

    /// <summary>
    /// Ids outside 1–8 match no case and change nothing. The list is fetched on every call, so a
    /// reload asks for it eight times.
    /// </summary>
    private void LayerAdded( long id )
    {
      List<LayerModel> layerModels = this.ViewModel.ProgramModel.GetLayerModels();

      LayerModel TryGet( long layerId )
      {
        return layerModels.FirstOrDefault( l => l.Id == layerId );
      }

      LayerModel layer = TryGet( id );
      switch( id - 1 )
      {
        case 0:
          this.ViewModel.Layer1 = layer;
          break;

        case 1:
          this.ViewModel.Layer2 = layer;
          break;

        case 2:
          this.ViewModel.Layer3 = layer;
          break;

        case 3:
          this.ViewModel.Layer4 = layer;
          break;

        case 4:
          this.ViewModel.Layer5 = layer;
          break;

        case 5:
          this.ViewModel.Layer6 = layer;
          break;

        case 6:
          this.ViewModel.Layer7 = layer;
          break;

        case 7:
          this.ViewModel.Layer8 = layer;
          break;
      }
    }

    /// <summary>
    /// Clears the slot for an id from 1 to 8; other ids are ignored.
    /// </summary>
    private void LayerRemoved( long id )
    {
      switch( id - 1 )
      {
        case 0:
          this.ViewModel.Layer1 = null;
          break;

        case 1:
          this.ViewModel.Layer2 = null;
          break;

        case 2:
          this.ViewModel.Layer3 = null;
          break;

        case 3:
          this.ViewModel.Layer4 = null;
          break;

        case 4:
          this.ViewModel.Layer5 = null;
          break;

        case 5:
          this.ViewModel.Layer6 = null;
          break;

        case 6:
          this.ViewModel.Layer7 = null;
          break;

        case 7:
          this.ViewModel.Layer8 = null;
          break;
      }
    }

    /// <summary>
    /// SecondPerPx turns seconds into pixels and TimeStringInterval is the number of seconds
    /// between labels. The row height is their product, so level 3 gives 30 × 6 = 180 px.
    /// </summary>
    private class ContentScheduleDisplayInfo
    {
      public int SecondPerPx { get; set; }
      public int TimeStringInterval { get; set; }
      public int PlayTimeLineRowHeight { get { return TimeStringInterval * SecondPerPx; } }

      public ContentScheduleDisplayInfo( int height, int interval )
      {
        this.SecondPerPx = height;
        this.TimeStringInterval = interval;
      }
    }

    /// <summary>
    /// Zoom levels: 1 px/s with labels every 300 s (300 px rows); 2 px/s every 60 s (120 px); 6
    /// px/s every 30 s (180 px); 12 px/s every 30 s (360 px).
    /// </summary>
    static ContentScheduleDisplayInfo Info_Level1 = new ContentScheduleDisplayInfo( 1, 300 );
    static ContentScheduleDisplayInfo Info_Level2 = new ContentScheduleDisplayInfo( 2, 60 );
    static ContentScheduleDisplayInfo Info_Level3 = new ContentScheduleDisplayInfo( 6, 30 );
    static ContentScheduleDisplayInfo Info_Level4 = new ContentScheduleDisplayInfo( 12, 30 );

    /// <summary>
    /// Scale 1, 2 and 3 select levels 2–4; any other value, including 0 and negatives, falls back
    /// to level 1.
    /// </summary>
    private ContentScheduleDisplayInfo GetDisplayInfo()
    {
      int scale = this.ViewModel.Scale;

      if( scale == 1 )
        return Info_Level2;
      else if( scale == 2 )
        return Info_Level3;
      else if( scale == 3 )
        return Info_Level4;
      else
        return Info_Level1;
    }

    /// <summary>
    /// Acts only when the selected layer has a selected content and the user confirms the warning.
    /// </summary>
    public void RemoveContents()
    {
      ContentFileModel[] selectedContents = this.ViewModel.SelectedLayerModel?.GetSelectedContents();
      if( selectedContents == null || selectedContents.Count() == 0 )
        return;

      if( MessageBoxHelper.ConfirmWarning( this.Owner, Properties.Resources.Msg_ConfirmRemoveContent ) )
      {
        this.ViewModel.SelectedLayerModel.RemoveContents( selectedContents );
      }
    }

    private void SetPrev()
    {
      // A missing selection maps to -1, and ids of 0 or less leave the order unchanged.
      long id = this.ViewModel.SelectedContentFileModel?.Id ?? -1;
      if( id  > 0 )
      {
        this.ViewModel.SelectedLayerModel.SetPrev( id );
      }
    }

    private void SetNext()
    {
      long id = this.ViewModel.SelectedContentFileModel?.Id ?? -1;
      if( id > 0 )
      {
        this.ViewModel.SelectedLayerModel.SetNext( id );
      }
    }

    private void ContentButtonClick( object param )
    {
      string command = ( param == null ) ? null : param.ToString();
      if( command == null )
        return;

      switch( command )
      {
        case "Prev":
          SetPrev();
          break;

        case "Next":
          SetNext();
          break;

        case "Remove":
          RemoveContents();
          break;

        // Unknown commands are ignored.
        default:
          break;
      }
    }

    private bool CanContentButtonClick( object param )
    {
      string command = ( param == null ) ? null : param.ToString();
      if( command == null )
        return false;

      switch( command )
      {
        case "Prev":
        case "Next":
          // Moving needs exactly one selected content; Remove allows any non-empty selection,
          // since the first selected item is non-null.
          return ( this.ViewModel.SelectedContentFileModels?.Count() ?? 0 ) == 1;

        case "Remove":
          return this.ViewModel.SelectedContentFileModel != null;

        default:
          return false;
      }
    }

    /// <summary>
    /// Slots are filled before the border position is computed.
    /// </summary>
    public void ProgramChanged()
    {
      ReloadLayers();
      UpdateBorderTop();
    }

    /// <summary>
    /// Builds a label every interval seconds until the next mark would pass the control height,
    /// skipping 0. At level 2 (60 s, 2 px/s, height 172800), 86400 × 2 does not exceed the height,
    /// so there are 1440 labels from 00:01:00 to 24:00:00.
    /// </summary>
    public void SetPlayTimeLine()
    {
      List<string> lines = new List<string>();

      ContentScheduleDisplayInfo displayInfo = GetDisplayInfo();
      int secondPerPx = displayInfo.SecondPerPx;
      int interval = displayInfo.TimeStringInterval;
      double height = this.ViewModel.ControlHeight;

      for( int index = 0; index <= MAX_TIME; index += interval )
      {
        if( ( index * secondPerPx > height ) )
          break;

        if( index != 0 )
        {
          TimeSpan timeSpan = new TimeSpan( 0, 0, index );
          // Hours come from TotalHours, so 86400 s prints as "24:00:00" instead of wrapping to 00.
          string timeLine = ( ( int )timeSpan.TotalHours ).ToString( "D2" ) + timeSpan.ToString( @"\:mm\:ss" );
          lines.Add( timeLine );
        }
      }

      UpdateTimeTable?.Invoke(null, lines);
    }

    /// <summary>
    /// Height and pixel factor must be set first, because SetPlayTimeLine reads ControlHeight and
    /// UpdateBorderTop reads SecondPerPx.
    /// </summary>
    public void ScaleUpdated()
    {
      ContentScheduleDisplayInfo displayInfo = GetDisplayInfo();
      this.ViewModel.PlayTimeLineRowHeight = displayInfo.PlayTimeLineRowHeight;
      this.ViewModel.ControlHeight = MAX_TIME * displayInfo.SecondPerPx;
      this.ViewModel.SecondPerPx = displayInfo.SecondPerPx;

      SetPlayTimeLine();
      UpdateBorderTop();
    }

    /// <summary>
    /// Selects the clicked layer and content and deselects every other slot, the audio layer
    /// included. A null layer or image becomes -1, which deselects all layers or all contents.
    /// </summary>
    public void AfterContentScheduleControlMouseDown( LayerModel layer, ContentsFileImage image )
    {
      long layerId = ( layer == null ) ? -1 : layer.Id;
      long contentId = ( image == null ) ? -1 : image.ContentFileID;

      foreach( LayerModel l in this.ViewModel.LayerModels )
      {
        if( l == null )
          continue;

        if( l.Id == layerId )
        {
          l.IsSelected = true;
          l.ContentSelectionChange( contentId );
        }
        else
        {
          l.IsSelected = false;
          l.ContentSelectionChange( -1 );
        }
      }
    }

    /// <summary>
    /// Places the border at program seconds times the pixel factor, so 3600 s at level 2 lands at
    /// 7200 px. It also makes bindings re-read ProgramPlayTime.
    /// </summary>
    public void UpdateBorderTop()
    {
      if( this.ViewModel.ProgramModel == null )
        return;

      TimeSpan temp = this.ViewModel.ProgramModel.PlayTime;
      this.ViewModel.ThrowProgramPlayTimePropertyChanged();
      this.ViewModel.TimeBorderTop = temp.TotalSeconds * this.ViewModel.SecondPerPx;
    }

    /// <summary>
    /// A layer change can add or remove slots and alter the program length, so both are refreshed.
    /// </summary>
    private void OnLayersPropertyChanged( object sender, object data )
    {
      ReloadLayers();
      UpdateBorderTop();
    }

    /// <summary>
    /// Only the border position depends on the program play time.
    /// </summary>
    private void OnProgramPlaytimeChanged( object sender, object data )
    {
      UpdateBorderTop();
    }
  }
}
