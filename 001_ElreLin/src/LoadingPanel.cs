/*
 * Covers whatever lies beneath it with a partly see-through white layer and a centred "Loading..."
 * text while IsLoading is true. The property's change callback is the only thing that switches
 * Visibility, and the constructor starts the panel collapsed to match the default of false.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LoadingPanelSample.Controls
{
    /// <summary>
    /// Covers its parent with a "Loading..." overlay while IsLoading is true; collapsed otherwise.
    /// </summary>
    public class LoadingPanel : Border
    {
        /// <summary>
        /// The callback runs only when the value actually changes, so setting true twice in a row
        /// does nothing more. It casts d to LoadingPanel, so the property works only on this type.
        /// </summary>
        public static readonly DependencyProperty IsLoadingProperty = DependencyProperty.Register(
            "IsLoading", typeof(bool), typeof(LoadingPanel),
            new PropertyMetadata(false, (d, e) => ((LoadingPanel)d).Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed));

        public LoadingPanel()
        {
            Visibility = Visibility.Collapsed;
            // In ARGB, 0xC0 alpha is 192 of 255, about 75% opaque, so the content below stays
            // faintly visible.
            Background = new SolidColorBrush(Color.FromArgb(0xC0, 0xFF, 0xFF, 0xFF));
            Child = new TextBlock
            {
                Text = "Loading...",
                FontSize = 24,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
        }

        public bool IsLoading
        {
            get { return (bool)GetValue(IsLoadingProperty); }
            set { SetValue(IsLoadingProperty, value); }
        }
    }
}
