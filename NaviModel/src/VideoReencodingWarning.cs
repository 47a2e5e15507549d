using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace NaviModel
{
    /// <summary>
    /// The banner the video window shows when a video plays badly and should be re-encoded: it
    /// offers re-encoding of the videos of the forms that reported it, or of every video form.
    /// </summary>
    public class VideoReencodingWarning : UserControl
    {
        private static VideoReencodingWarning _instance;
        public static VideoReencodingWarning Instance => _instance ?? (_instance = new VideoReencodingWarning());

        private readonly List<VideoForm> targetForms = new List<VideoForm>();
        private VideoWindow window;

        private VideoReencodingWarning()
        {
            var panel = new DockPanel { Background = Brushes.LightYellow };
            var dismiss = new Button { Content = "Dismiss", Margin = new Thickness(2) };
            var all = new Button { Content = "Re-encode all", Margin = new Thickness(2) };
            var these = new Button { Content = "Re-encode", Margin = new Thickness(2) };
            DockPanel.SetDock(dismiss, Dock.Right);
            DockPanel.SetDock(all, Dock.Right);
            DockPanel.SetDock(these, Dock.Right);
            panel.Children.Add(dismiss);
            panel.Children.Add(all);
            panel.Children.Add(these);
            panel.Children.Add(new TextBlock { Text = "The video does not play correctly. Re-encoding the file may help.", VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(4, 0, 4, 0) });
            Content = panel;

            these.Click += (s, e) => new videoReencoding().startReencodeVideosFromAllVideoForms(new List<VideoForm>(targetForms));
            all.Click += (s, e) => new videoReencoding().startReencodeVideosFromAllVideoForms(window.VideoForms());
            dismiss.Click += (s, e) => window?.ToggleReencodeWarning(false);
        }

        public VideoReencodingWarning InitializeWarningWindowInstance(VideoWindow videoWindow)
        {
            window = videoWindow;
            return this;
        }

        /// <summary>Adds the form whose videos the warning is about; a form is listed once.</summary>
        public void setTargetVideoForms(VideoForm form)
        {
            if (!targetForms.Contains(form))
                targetForms.Add(form);
        }

        public void reset()
        {
            targetForms.Clear();
        }
    }
}
