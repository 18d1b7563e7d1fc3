/*
 * A small "?" button that toggles a popup showing a bold title above wrapped text. Title and Text
 * are dependency properties, so they can be set or bound in XAML, and the popup's content binds
 * back to them through its ancestor UserControl. Title defaults to "도움말" and Text to an empty
 * string.
 */
using System.Windows;
using System.Windows.Controls;

namespace CALROZA.Controls
{
    /// <summary>
    /// 도움말 툴팁 컨트롤 - (? 버튼 클릭 시 Popup 표시)
    /// </summary>
    public partial class HelpTooltip : UserControl
    {
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(HelpTooltip),
                new PropertyMetadata("도움말"));

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(HelpTooltip),
                new PropertyMetadata(""));

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public HelpTooltip()
        {
            InitializeComponent();
            this.Loaded += HelpTooltip_Loaded;
        }

        /// <summary>
        /// PlacementTarget is set once the control has loaded and again each time the popup opens,
        /// so the popup appears below this control's own button.
        /// </summary>
        private void HelpTooltip_Loaded(object sender, RoutedEventArgs e)
        {
            TooltipPopup.PlacementTarget = HelpButton;
        }

        private void HelpButton_Click(object sender, RoutedEventArgs e)
        {
            if (TooltipPopup.IsOpen)
            {
                TooltipPopup.IsOpen = false;
            }
            else
            {
                TooltipPopup.PlacementTarget = HelpButton;
                TooltipPopup.IsOpen = true;
            }
            // Marks the click as handled so it stops bubbling to Click handlers on parent
            // elements.
            e.Handled = true;
        }
    }
}
