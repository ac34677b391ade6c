/*
 * Plays one media file in a MediaElement and keeps the position slider, the time text and the play
 * button in step with it. Setting SourceFile loads the file and starts playing; a 200 ms timer,
 * started by Play, copies the position into the slider and text. The preview volume and mute are
 * read from the application settings when the control is built and written back by Closing. A
 * playback failure also runs Closing before OpenFailed is raised.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

namespace AuthoringTool
{
    /// <summary>
    /// Plays a video or audio source file with play, stop, seek and the preview volume of the
    /// application settings (0 to 100). A file the player
    /// cannot open raises OpenFailed, asking for the browser to play it instead.
    /// </summary>
    public partial class AVPlayer : UserControl
    {
        /// <summary>
        /// With the Tunnel strategy, handlers on ancestor elements run before those on the player
        /// itself.
        /// </summary>
        public static RoutedEvent OpenFailedEvent = EventManager.RegisterRoutedEvent(
            "OpenFailed", RoutingStrategy.Tunnel, typeof(RoutedEventHandler), typeof(AVPlayer));

        public event RoutedEventHandler OpenFailed
        {
            add { AddHandler(OpenFailedEvent, value); }
            remove { RemoveHandler(OpenFailedEvent, value); }
        }

        private readonly DispatcherTimer _timer;
        private SourceFile _sourceFile;
        private bool _playing;

        /// <summary>The file to play; setting it starts playing.</summary>
        public SourceFile SourceFile
        {
            get { return _sourceFile; }
            set
            {
                _sourceFile = value;
                // Playback starts right away; the slider's maximum is set later, in
                // Media_MediaOpened, once the duration is known.
                Media.Source = new Uri(value.FilePath);
                Play();
            }
        }

        public AVPlayer()
        {
            InitializeComponent();
            var settings = SettingsManager.Instance.ApplicationSettings;
            Volume.Volume = (int)settings.PreviewVolume;
            Volume.Mute = settings.PreviewMute;
            // MediaElement volume runs from 0 to 1, so the 0 to 100 scale is divided by 100; for
            // example, 50 gives 0.5.
            Media.Volume = Volume.ActualVolume / 100.0;
            _timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(200) };
            _timer.Tick += Timer_Tick;
        }

        /// <summary>Stops and releases the media before the owner closes; the volume is kept for the next preview.</summary>
        public void Closing()
        {
            var settings = SettingsManager.Instance.ApplicationSettings;
            settings.PreviewVolume = Volume.Volume;
            settings.PreviewMute = Volume.Mute;
            // The timer is stopped first so no tick reads the position of media that is being
            // closed.
            _timer.Stop();
            Media.Stop();
            Media.Close();
        }

        private void Play()
        {
            Media.Play();
            _playing = true;
            _timer.Start();
            PlayButton.Content = "Pause";
        }

        private void Pause()
        {
            Media.Pause();
            _playing = false;
            PlayButton.Content = "Play";
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            PositionSlider.Value = Media.Position.TotalSeconds;
            TimeText.Text = Media.Position.ToString(@"hh\:mm\:ss");
        }

        private void Media_MediaOpened(object sender, RoutedEventArgs e)
        {
            // The maximum is in seconds, the same unit Timer_Tick writes, so slider values map
            // straight to positions; media with no known duration gets 0.
            PositionSlider.Maximum = Media.NaturalDuration.HasTimeSpan ? Media.NaturalDuration.TimeSpan.TotalSeconds : 0;
        }

        private void Media_MediaEnded(object sender, RoutedEventArgs e)
        {
            // Stop rewinds to the start, Pause resets the button and flag, and the direct tick
            // shows the rewound position at once instead of waiting for the timer.
            Media.Stop();
            Pause();
            Timer_Tick(this, EventArgs.Empty);
        }

        private void Media_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            // Closing saves the volume and releases the media before the event asks the owner to
            // play the file another way.
            Closing();
            RaiseEvent(new AVPlayeOpenFailedEvnetArgs(true) { RoutedEvent = OpenFailedEvent });
        }

        private void PlayButton_Click(object sender, RoutedEventArgs e)
        {
            if (_playing)
            {
                Pause();
            }
            else
            {
                Play();
            }
        }

        private void StopButton_Click(object sender, RoutedEventArgs e)
        {
            Media.Stop();
            Pause();
            Timer_Tick(this, EventArgs.Empty);
        }

        private void PositionSlider_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            // The slider value is in seconds, so 90.5 seeks to 1 minute 30.5 seconds; the same
            // seek also runs on mouse release below.
            Media.Position = TimeSpan.FromSeconds(PositionSlider.Value);
        }

        private void PositionSlider_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Media.Position = TimeSpan.FromSeconds(PositionSlider.Value);
        }

        private void VolumeSlider_VolumeChanged(object sender, RoutedEventArgs e)
        {
            Media.Volume = Volume.ActualVolume / 100.0;
        }
    }
}
