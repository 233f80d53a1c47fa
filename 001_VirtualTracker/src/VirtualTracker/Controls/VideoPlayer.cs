/*
 * Defines the video types: a source element, a packaged-resource source and a player view that
 * tracks only its status. Setting Source or AutoPlay reruns Load, which derives Status from them.
 * Play, Pause and Stop only change Status, and only once a source has made the player ready.
 */
using Xamarin.Forms;

namespace VirtualTracker.Controls
{
    /// <summary>
    /// Where a video player's video stands.
    /// </summary>
    public enum VideoStatus
    {
        /// <summary>
        /// Held while Source is null; Play and Pause leave it unchanged.
        /// </summary>
        NotReady,
        Playing,
        Paused
    }

    /// <summary>
    /// A video to play.
    /// </summary>
    public abstract class VideoSource : Element
    {
    }

    /// <summary>
    /// A video packaged with the app (its path in the platform's resources).
    /// </summary>
    public class ResourceVideoSource : VideoSource
    {
        public static readonly BindableProperty PathProperty = BindableProperty.Create(nameof(Path), typeof(string), typeof(ResourceVideoSource), null);

        public string Path
        {
            get { return (string)GetValue(PathProperty); }
            set { SetValue(PathProperty, value); }
        }
    }

    /// <summary>
    /// The walkthrough's video: keeps its source and status; ready (paused, or playing with AutoPlay) once it has a source,
    /// and Play/Pause switch the status. The platform shows no picture.
    /// </summary>
    public class VideoPlayer : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(VideoSource), typeof(VideoPlayer), null,
            propertyChanged: (bindable, oldValue, newValue) => ((VideoPlayer)bindable).Load());

        /// <summary>
        /// Defaults to true, so a player given a source starts as Playing unless AutoPlay is set to
        /// false.
        /// </summary>
        public static readonly BindableProperty AutoPlayProperty = BindableProperty.Create(nameof(AutoPlay), typeof(bool), typeof(VideoPlayer), true,
            propertyChanged: (bindable, oldValue, newValue) => ((VideoPlayer)bindable).Load());

        /// <summary>
        /// Stored only; nothing in this class reads it.
        /// </summary>
        public static readonly BindableProperty AreTransportControlsEnabledProperty = BindableProperty.Create(nameof(AreTransportControlsEnabled),
            typeof(bool), typeof(VideoPlayer), true);

        public static readonly BindableProperty StatusProperty = BindableProperty.Create(nameof(Status), typeof(VideoStatus), typeof(VideoPlayer),
            VideoStatus.NotReady);

        public VideoSource Source
        {
            get { return (VideoSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public bool AutoPlay
        {
            get { return (bool)GetValue(AutoPlayProperty); }
            set { SetValue(AutoPlayProperty, value); }
        }

        public bool AreTransportControlsEnabled
        {
            get { return (bool)GetValue(AreTransportControlsEnabledProperty); }
            set { SetValue(AreTransportControlsEnabledProperty, value); }
        }

        public VideoStatus Status
        {
            get { return (VideoStatus)GetValue(StatusProperty); }
            // Private setter: outside code changes the status only through Play, Pause and Stop,
            // or by setting Source and AutoPlay.
            private set { SetValue(StatusProperty, value); }
        }

        public void Play()
        {
            // Ignored while not ready, so calling Play before a source is set never yields
            // Playing.
            if (Status != VideoStatus.NotReady)
            {
                Status = VideoStatus.Playing;
            }
        }

        public void Pause()
        {
            if (Status != VideoStatus.NotReady)
            {
                Status = VideoStatus.Paused;
            }
        }

        public void Stop()
        {
            // Stop has no state of its own; it ends as Paused, just like Pause.
            Pause();
        }

        private void Load()
        {
            // Example: setting Source with AutoPlay false gives Paused. Setting AutoPlay to true
            // later reruns this and gives Playing, even over a status that Pause had set.
            Status = Source == null ? VideoStatus.NotReady : AutoPlay ? VideoStatus.Playing : VideoStatus.Paused;
        }
    }
}
