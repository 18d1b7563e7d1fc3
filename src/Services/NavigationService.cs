/*
 * Shows pages in the main window's Frame and resizes the window after each navigation. Each
 * navigation method either builds a new page or takes one from the caller. It hands a DeviceModel
 * to a PptSetupPage through setDevice where one applies, navigates the Frame, then sets the window
 * to the smaller of a 1200×700 default and 90% of the primary screen, with an 800×500 minimum.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using CALROZA.Models;
using CALROZA.Pages;
using CALROZA.Services;

namespace CALROZA.Services
{
    /// <summary>
    /// NavigationService - MainWindow.xaml.cs에서 추출한 페이지 네비게이션 서비스
    /// </summary>
    public class NavigationService
    {
        private readonly Frame _mainContentFrame;
        private readonly Window _mainWindow;
        
        // 화면 크기 베이스 계산 상수
        private const double DEFAULT_WIDTH = 1200;
        private const double DEFAULT_HEIGHT = 700;
        /// <summary>
        /// The minimums are set even when they exceed 90% of the screen; WPF then lets MinWidth and
        /// MinHeight win over Width and Height.
        /// </summary>
        private const double MIN_WIDTH = 800;
        private const double MIN_HEIGHT = 500;
        private const double SCREEN_PERCENTAGE = 0.9;
        
        public NavigationService(Frame mainContentFrame, Window mainWindow)
        {
            _mainContentFrame = mainContentFrame;
            _mainWindow = mainWindow;
        }
        
        /// <summary>
        /// 현재 화면 크기 비율에 맞게 창 크기 조정
        /// </summary>
        public void AdjustWindowToScreenSize()
        {
            double screenWidth = SystemParameters.PrimaryScreenWidth;
            double screenHeight = SystemParameters.PrimaryScreenHeight;

            // 화면의 90%만 사용하도록 제한
            double availableWidth = screenWidth * SCREEN_PERCENTAGE;
            // For example, a 1366×768 screen gives 1229.4×691.2 available, so the window becomes
            // 1200 wide and 691.2 tall.
            double availableHeight = screenHeight * SCREEN_PERCENTAGE;

            // 기본 크기와 사용 가능한 공간 중 작은 값 선택
            _mainWindow.Width = Math.Min(DEFAULT_WIDTH, availableWidth);
            _mainWindow.Height = Math.Min(DEFAULT_HEIGHT, availableHeight);

            // 최소 크기 설정
            _mainWindow.MinWidth = MIN_WIDTH;
            _mainWindow.MinHeight = MIN_HEIGHT;
        }
        
        /// <summary>
        /// 페이지별로 창 크기 조정
        /// </summary>
        private void AdjustWindowForPage(string pageName)
        {
            // Repeats the AdjustWindowToScreenSize calculation, so each navigation sets the window
            // back to that size and undoes any resize the user made.
            double screenWidth = SystemParameters.PrimaryScreenWidth;
            double screenHeight = SystemParameters.PrimaryScreenHeight;

            // 화면의 90%만 사용
            double availableWidth = screenWidth * SCREEN_PERCENTAGE;
            double availableHeight = screenHeight * SCREEN_PERCENTAGE;

            // 기본 크기와 사용 가능한 공간 중 작은 값 선택
            _mainWindow.Width = Math.Min(DEFAULT_WIDTH, availableWidth);
            _mainWindow.Height = Math.Min(DEFAULT_HEIGHT, availableHeight);

            // 최소 크기 설정
            _mainWindow.MinWidth = MIN_WIDTH;
            _mainWindow.MinHeight = MIN_HEIGHT;
        }

        /// <summary>
        /// 페이지 네비게이션
        /// </summary>
        public void NavigateToPage(string pageName, PageFactoryDelegate pageFactory = null, DeviceModel deviceModel = null)
        {
            // A null factory leaves the current page in place and does not resize the window.
            if (pageFactory == null)
                return;

            // The factory is called on every navigation, so the page shown is whatever instance it
            // returns.
            Page page = pageFactory();

            // PptSetupPage는 DeviceModel이 필요
            if (page is PptSetupPage setupPage && deviceModel != null)
            {
                setupPage.setDevice(deviceModel);
            }

            _mainContentFrame.Navigate(page);
            
            // 페이지별 창 크기 조정
            AdjustWindowForPage(pageName);
        }
        
        /// <summary>
        /// IntroPage로 네비게이션 (비디오 경로 전달)
        /// </summary>
        public void NavigateToIntroPage(string videoPath)
        {
            // A new IntroPage is created on each call.
            var introPage = new IntroPage(videoPath);
            _mainContentFrame.Navigate(introPage);
            AdjustWindowForPage("IntroPage");
        }
        
        /// <summary>
        /// SetupPage로 네비게이션 (장치 연결됨)
        /// </summary>
        public void NavigateToSetupPage(PptSetupPage setupPage, DeviceModel deviceModel)
        {
            // Reuses the caller's instance instead of creating one. The model is passed to
            // setDevice even when it is null.
            if (setupPage != null)
            {
                setupPage.setDevice(deviceModel);
                _mainContentFrame.Navigate(setupPage);
                AdjustWindowForPage("MainPage");
            }
        }
        
        /// <summary>
        /// NoDevicePage로 네비게이션 (장치 미연결)
        /// </summary>
        public void NavigateToNoDevicePage()
        {
            var noDevicePage = new NoDevicePage();
            _mainContentFrame.Navigate(noDevicePage);
            AdjustWindowForPage("NoDevicePage");
        }
    }
}
