/*
 * Keeps a volume level and a mute flag, where ActualVolume is the level in effect (0 while muted).
 * A change to either raises a notification for ActualVolume only.
 */
using Garlatix;

namespace AuthoringTool
{
	public class VolumeSliderViewModel : ViewModel
	{
		private bool _mute;
		private int _volume;

		public int ActualVolume
		{
			get
			{
				if (Mute)
					return 0;
				else
					return Volume;
			}
			set
			{
				Volume = value;
			}
		}
		public int Volume
		{
			get { return _volume; }
			set
			{
				if (_volume != value)
				{
					_volume = value;
					// Setting the volume also sets mute from the new value. For example, muted at
					// 40, then set to 55, mute is cleared and ActualVolume becomes 55. Set to 0,
					// it mutes.
					_mute = _volume == 0;
					OnPropertyChanged(nameof(ActualVolume));
				}
			}
		}
		public bool Mute
		{
			get { return _mute; }
			set
			{
				if (_mute != value)
				{
					_mute = value;
					OnPropertyChanged(nameof(ActualVolume));
				}
			}
		}
	}
}
