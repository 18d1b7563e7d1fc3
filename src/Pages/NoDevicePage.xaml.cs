/*
 * Shown while no supported headset is connected.
 */
using System.Windows.Controls;

namespace CALROZA.Pages
{
    /// <summary>
    /// 장치 미연결 페이지
    /// </summary>
    public partial class NoDevicePage : Page
    {
        public NoDevicePage()
        {
            InitializeComponent();
        }
    }
}
