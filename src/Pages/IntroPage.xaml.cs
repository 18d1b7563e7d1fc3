/*
 * Plays the intro clip from the path it is given while the program looks for a headset.
 */
using System;
using System.Windows.Controls;

namespace CALROZA.Pages
{
    /// <summary>
    /// 인트로 영상 페이지
    /// </summary>
    public partial class IntroPage : Page
    {
        public IntroPage(string videoPath)
        {
            InitializeComponent();
            IntroVideo.Source = new Uri(videoPath, UriKind.Absolute);
        }
    }
}
