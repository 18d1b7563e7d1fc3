/*
 * Runs a settings page that shows a push-to-talk headset's settings and passes the user's edits to
 * the hosting MainWindow. When the user clicks a dial, moves a slider, clicks a toggle or checks a
 * radio button, the page updates its own look and then calls a MainWindow Send method. For most
 * toggles it then waits 100 ms and calls the matching Read method; clicking a setting's caption
 * calls only the Read method. The public lowercase set methods carry values back into the page and
 * update controls without sending anything, except the two volume setters, which also forward the
 * level. Both drawn dials share the Center and Radius geometry and keep their levels in
 * currentStep and currentStepMic.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using System.Threading;

namespace CALROZA.Pages
{
    public partial class PptSetupPage : Page
    {
        /// <summary>
        /// The speaker dial has five levels; StepSlider_ValueChanged sets this back to 5 on every
        /// slider move.
        /// </summary>
        private int MaxSteps = 5;
        /// <summary>
        /// Speaker level. The dial and slider handlers keep it between 1 and 5, while
        /// setSpeakerVolume also lets 0 through.
        /// </summary>
        private int currentStep = 1;
        private int MaxStepsMic = 15;
        /// <summary>
        /// Mic level. The slider and a dial click keep it between 1 and 15, and setMicVolume
        /// accepts 0 to 15.
        /// </summary>
        private int currentStepMic = 1;
        /// <summary>
        /// Both dial canvases are 200 by 200 pixels, so the dots sit on a circle of radius 80
        /// around the point (100, 100).
        /// </summary>
        private const double Radius = 80;
        private const double Center = 100;
        /// <summary>
        /// Polling timer; each tick reads one of the two volumes through MainWindow.
        /// </summary>
        private DispatcherTimer _timer;
        /// <summary>
        /// Flips on every tick so that the reads alternate between mic and speaker.
        /// </summary>
        private bool isToggle = false;
        /// <summary>
        /// Set by setVolumeLevel while it checks radio buttons itself, so that
        /// VolumeGroupRadio_Checked does not send those changes back to the device.
        /// </summary>
        private bool isUpdatingVolumeGroupUI = false;

        public PptSetupPage()
        {
            InitializeComponent();
            // Draws both dials from the starting levels of 1. While InitializeComponent ran, the
            // sliders' XAML Value of 1 may already have raised ValueChanged; at that point the
            // page is not in a window, so Window.GetWindow returns null and nothing is sent.
            DrawSteps();
            UpdateDial();
            DrawStepsMic();
            UpdateDialMic();
      
            _timer = new DispatcherTimer();
            // Ticks every 10 seconds, so once the timer runs each volume is read every 20 seconds.
            _timer.Interval = TimeSpan.FromSeconds(10);
            _timer.Tick += Timer_Tick;
            _timer.Start();
        }
        public void setSpeakerVolume (int volume)
        {
            // Levels outside 0 to 5 are dropped without touching the device or the UI.
            if (volume < 0 || volume > MaxSteps)
                return;

            currentStep = volume;

            // Sends the level to the device first, then redraws the dial and its labels.
            UpdateDialSpkToDevice(currentStep);
            DrawSteps();
            UpdateDial();
            // Moving the slider raises StepSlider_ValueChanged when the value actually changes,
            // and that handler clamps, sends and redraws once more; an unchanged value raises
            // nothing.
            StepSlider.Value = currentStep;
        }

        public void setMicVolume(int volume)
        {
            // Levels outside 0 to 15 are dropped without touching the device or the UI.
            if (volume < 0 || volume > MaxStepsMic)
                return;

            currentStepMic = volume;
            
            UpdateDialMicToDevice(currentStepMic);
            DrawStepsMic();
            UpdateDialMic();
            // As with the speaker slider, a changed value raises StepSliderMic_ValueChanged, which
            // sends the level again.
            StepSliderMic.Value = currentStepMic;
        }

        public void setDevice (Models.DeviceModel dm)
        {
            DeviceName.Text = dm.DeviceName;
            // Builds the same "VID : … ,PID : … , Ver : …" layout as the placeholder text in the
            // XAML.
            DeviceData.Text = "VID : " + dm.Vid + " ,PID : " + dm.Pid + " , Ver : " + dm.Version;
        }


        private void Timer_Tick(object sender, EventArgs e)
        {
            // Window.GetWindow returns null while the page is not hosted, and the cast also yields
            // null for any window that is not MainWindow; in both cases the tick does nothing.
            var mainWindow = Window.GetWindow(this) as MainWindow;
            if (mainWindow != null)
            {
                // isToggle starts as false, so the first tick reads the mic volume, the second the
                // speaker volume, and so on.
                if (isToggle)
                {
                    isToggle = false;
                    mainWindow.ReadSpeakerVolume();
                }
                else
                {
                    isToggle = true;
                    mainWindow.ReadMicVolume();
                }
            }
        }

        /// <summary>
        /// Rebuilds all five speaker dots on every call and colours the first currentStep of them;
        /// clearing first keeps old dots from piling up in the ItemsControl.
        /// </summary>
        private void DrawSteps()
        {
            StepIndicators.Items.Clear();

            for (int i = 0; i < MaxSteps; i++)
            {
                // Dots are 270/(MaxSteps-1) = 67.5 degrees apart, starting at 0 degrees. Screen y
                // grows downward, so angles run clockwise: dot 0 is at the right and dot 4 (270
                // degrees) sits straight above the centre.
                double angle = (i * (270.0 / (MaxSteps - 1))) * Math.PI / 180.0;
                // Subtracting 5, half of the 10-pixel dot, centres each dot on its point; dot 0
                // lands at left 175, top 95.
                double x = Center + Radius * Math.Cos(angle) - 5;
                double y = Center + Radius * Math.Sin(angle) - 5;

                // With currentStep 3, dots 0, 1 and 2 are blue and dots 3 and 4 are grey; a level
                // of 0 leaves every dot grey.
                Ellipse step = new Ellipse
                {
                    Width = 10,
                    Height = 10,
                    Fill = i <= currentStep - 1 ? Brushes.DodgerBlue : Brushes.LightGray,
                    Tag = i
                };

                Canvas.SetLeft(step, x);
                Canvas.SetTop(step, y);

                StepIndicators.Items.Add(step);
            }
        }

        private void UpdateDial()
        {
            StepLabel.Text = $"Spk {currentStep}";
            // The slider can raise ValueChanged during InitializeComponent, before this label is
            // created, because the label follows the slider in the XAML.
            if (StepCountLabel != null)
            {
                StepCountLabel.Text = $"{currentStep}";
            }
        }

        /// <summary>
        /// Forwards the level only while the page sits inside MainWindow; otherwise the change
        /// stays on screen.
        /// </summary>
        private void UpdateDialSpkToDevice(int volume)
        {
            var mainWindow = Window.GetWindow(this) as MainWindow;
            if (mainWindow != null)
            {
                mainWindow.SetSpeakerVolume(volume);
            }
        }

        private void DialCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Measures the click from the dial centre. Atan2 returns -180 to 180 degrees,
            // clockwise on screen.
            Point p = e.GetPosition(DialCanvas);
            double dx = p.X - Center;
            double dy = p.Y - Center;
            double angle = Math.Atan2(dy, dx) * (180.0 / Math.PI);
            
            if (angle < -45)
                angle += 360;

            // Angles below -45 were folded up by 360, so the range runs from -45 to 315 degrees
            // and the empty up-right quarter is split between the first and the last dot.

     
            // Picks the nearest dot, 67.5 degrees apart as DrawSteps places them: a click straight
            // to the right gives level 1, straight below 90 / 67.5 = 1.33, which is level 2, and
            // straight above 270 / 67.5 = 4, which is level 5.
            double stepAngle = 270.0 / (MaxSteps - 1);
            // Angles from -45 to 315 give 0 to 6; the clamp below turns these into 1 to 5.
            int step = (int)Math.Round(angle / stepAngle) + 1;

            // Ensure step is within valid range (1 to MaxSteps)
            step = Math.Max(1, Math.Min(MaxSteps, step));

            currentStep = step;

            // Only the dial and its labels are redrawn here; StepSlider keeps its previous value
            // after a dial click.
            UpdateDialSpkToDevice(currentStep);
            DrawSteps();
            UpdateDial();
        }
      
        private void StepSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            MaxSteps = 5;     

            // The slider snaps to whole ticks from 1 to 5. The cast drops any fraction and the
            // clamp bounds the result to 1–5.
            currentStep = Math.Max(1, Math.Min(MaxSteps, (int)e.NewValue));
  
            // Every slider change is sent to the device, including the one caused by
            // setSpeakerVolume.
            UpdateDialSpkToDevice(currentStep);
            DrawSteps();
            UpdateDial();
        }

        private void DrawStepsMic()
        {
            // Rebuilds all fifteen mic dots on every call.
            StepIndicatorsMic.Items.Clear();

            for (int i = 0; i < MaxStepsMic; i++)
            {
                // from 135°, spanning 270°
                double angle = (135 + i * (270.0 / (MaxStepsMic - 1))) * Math.PI / 180.0;
                // Dots are 270/14 ≈ 19.29 degrees apart. They run clockwise from 135 degrees
                // (lower left) over the top to 405 = 45 degrees (lower right), and the -5 centres
                // each 10-pixel dot.
                double x = Center + Radius * Math.Cos(angle) - 5;
                double y = Center + Radius * Math.Sin(angle) - 5;

                // Fills the first currentStepMic dots: level 15 fills all of them and level 0
                // fills none.
                Ellipse dot = new Ellipse
                {
                    Width = 10,
                    Height = 10,
                    Fill = (i < currentStepMic) ? Brushes.DodgerBlue : Brushes.LightGray,
                    Tag = i
                };

                Canvas.SetLeft(dot, x);
                Canvas.SetTop(dot, y);

                StepIndicatorsMic.Items.Add(dot);
            }
        }

        private void UpdateDialMic()
        {
            StepLabelMic.Text = $"Mic {currentStepMic}";
            // Needs the same null guard as the speaker count label, because the mic slider can
            // fire during InitializeComponent before this label exists.
            if (StepCountLabelMic != null)
            {
                StepCountLabelMic.Text = $"{currentStepMic}";
            }
        }

        private void UpdateDialMicToDevice(int volume)
        {
            var mainWindow = Window.GetWindow(this) as MainWindow;
            if (mainWindow != null)
            {
                mainWindow.SetMicVolume(volume);
            }
        }

        private void StepSliderMic_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            MaxStepsMic = 15;
            if (StepCountLabelMic != null)
            {
                StepCountLabelMic.Text = MaxStepsMic.ToString();
            }
        
            // Truncates and clamps the slider value to 1–15. UpdateDialMic below then writes this
            // level into the count label, so the label ends up showing the level.
            currentStepMic = Math.Max(1, Math.Min(MaxStepsMic, (int)e.NewValue));

            UpdateDialMicToDevice(currentStepMic);
            DrawStepsMic();
            UpdateDialMic();
        }

       

        private void DialCanvasMic_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Point p = e.GetPosition(DialCanvasMic);
            double dx = p.X - Center;
            double dy = p.Y - Center;
            double angle = Math.Atan2(dy, dx) * (180.0 / Math.PI);

            // Normalize angle to 90–450
            if (angle < 90)
                angle += 360;

            // After the fold above and this shift, 0 means a click on the first dot (135 degrees
            // on screen, lower left), and the value grows clockwise; the empty gap straight below
            // the centre is split between the first and the last dot.
            angle -= 135;

            // Map angle to 0–14 (0-based index for indicators)
            double stepAngle = 270.0 / (MaxStepsMic-1);
            // Picks the nearest dot, about 19.29 degrees apart: a click straight above the centre
            // gives 270 - 135 = 135, and 135 / 19.29 = 7, the middle dot.
            int step = (int)Math.Round(angle / stepAngle);

            // Ensure step is within valid range (0 to MaxStepsMic-1)
            step = Math.Max(0, Math.Min(MaxStepsMic - 1, step));  // 0-based index for indicators

            // Dot index 0 to 14 is level 1 to 15, the slider's scale; StepSliderMic is not moved.
            currentStepMic = step + 1;

            UpdateDialMicToDevice(currentStepMic);
            DrawStepsMic();
            UpdateDialMic();
        }
        /// <summary>
        /// The click has already flipped IsChecked. The handler restyles the button for the new
        /// state, sends it, blocks the UI thread for 100 ms, and then asks MainWindow to read the
        /// mode back.
        /// </summary>
        private void ModeToggle_Click(object sender, RoutedEventArgs e)
        {
            var toggle = sender as ToggleButton;
            if (toggle != null)
            {
                if (toggle.IsChecked == true)
                {
                    toggle.Content = "ON";
                    toggle.Background = new SolidColorBrush(Color.FromRgb(0x4C, 0xAF, 0x50)); // Green
                }
                else
                {
                    toggle.Content = "OFF";
                    toggle.Background = new SolidColorBrush(Color.FromRgb(0xFF, 0x6B, 0x6B)); // Red
                }
                
                // Send command to device directly
                var mainWindow = Window.GetWindow(this) as MainWindow;
                if (mainWindow != null)
                {
                    // IsChecked is a nullable bool; comparing it with true sends false both when
                    // it is unchecked and when it is indeterminate.
                    mainWindow.SendModeCommand(toggle.IsChecked == true);
                    Thread.Sleep(100);
                    mainWindow.ReadModeEnabled();
                }
            }
        }

        /// <summary>
        /// Checked means wideband ("Wide") and unchecked means narrowband, the same mapping
        /// setBandSetting uses; the same send, pause and read-back steps follow.
        /// </summary>
        private void BandToggle_Click(object sender, RoutedEventArgs e)
        {
            var toggle = sender as ToggleButton;
            if (toggle != null)
            {
                if (toggle.IsChecked == true)
                {
                    toggle.Content = "Wide";
                    toggle.Background = new SolidColorBrush(Color.FromRgb(0x4C, 0xAF, 0x50)); // Green
                }
                else
                {
                    toggle.Content = "Narrow";
                    toggle.Background = new SolidColorBrush(Color.FromRgb(0xFF, 0x6B, 0x6B)); // Red
                }

                // Send command to device directly
                var mainWindow = Window.GetWindow(this) as MainWindow;
                if (mainWindow != null)
                {
                    mainWindow.SendBandCommand(toggle.IsChecked == true);
                    Thread.Sleep(100);
                    mainWindow.ReadBandSetting();
                }
            }
        }

        /// <summary>
        /// Same send, 100 ms pause and read-back steps for the wheel beep tone, read back through
        /// ReadWheelBeepTone.
        /// </summary>
        private void WheelBeepToneToggle_Click(object sender, RoutedEventArgs e)
        {
            var toggle = sender as ToggleButton;
            if (toggle != null)
            {
                if (toggle.IsChecked == true)
                {
                    toggle.Content = "ON";
                    toggle.Background = new SolidColorBrush(Color.FromRgb(0x4C, 0xAF, 0x50)); // Green
                }
                else
                {
                    toggle.Content = "OFF";
                    toggle.Background = new SolidColorBrush(Color.FromRgb(0xFF, 0x6B, 0x6B)); // Red
                }

                // Send command to device directly
                var mainWindow = Window.GetWindow(this) as MainWindow;
                if (mainWindow != null)
                {
                    mainWindow.SendWheelBeepToneCommand(toggle.IsChecked == true);
                    Thread.Sleep(100);
                    mainWindow.ReadWheelBeepTone();
                }
            }
        }
        /// <summary>
        /// Runs for every radio button that becomes checked, whether the user checks it or code
        /// does; the guard below filters out the code path.
        /// </summary>
        private void VolumeGroupRadio_Checked(object sender, RoutedEventArgs e)
        {
            // setVolumeLevel raises this event while it sets IsChecked; returning here keeps a
            // value read from the device from being sent back as a new command.
            if (isUpdatingVolumeGroupUI)
                return;

            var radioButton = sender as RadioButton;
            if (radioButton != null && radioButton.Tag != null)
            {
                // Tag holds 0, 1 or 2 for Low, Mid and High in the XAML; int.Parse throws a
                // FormatException on a Tag that is not a number.
                int selectedVolume = int.Parse(radioButton.Tag.ToString());

                radioButton.IsChecked = true;

                // Send command to device directly
                var mainWindow = Window.GetWindow(this) as MainWindow;
                if (mainWindow != null)
                {
                    // Unlike the toggles, the volume group command is not followed by a read-back.
                    mainWindow.SendVolumeGroupCommand(selectedVolume);
                }
            }
        }

        /// <summary>
        /// Checked means PTT and unchecked means Gamepad, the same mapping setButtonType uses.
        /// </summary>
        private void ButtonTypeToggle_Click(object sender, RoutedEventArgs e)
        {
            var toggle = sender as ToggleButton;
            if (toggle != null)
            {
                if (toggle.IsChecked == true)
                {
                    toggle.Content = "PTT";
                    toggle.Background = new SolidColorBrush(Color.FromRgb(0x4C, 0xAF, 0x50)); // Green
                }
                else
                {
                    toggle.Content = "Gamepad";
                    toggle.Background = new SolidColorBrush(Color.FromRgb(0xFF, 0x6B, 0x6B)); // Red
                }

                // Send command to device directly
                var mainWindow = Window.GetWindow(this) as MainWindow;
                if (mainWindow != null)
                {
                    mainWindow.SendButtonTypeCommand(toggle.IsChecked == true);
                    Thread.Sleep(100);
                    mainWindow.ReadButtonType();
                }
            }
        }

        // public function to setBandSetting
        public void setBandSetting(bool isWideband)
        {
            // Setting IsChecked in code does not raise Click, so this setter and the others like
            // it restyle the button without sending a command to the device.
            if (isWideband)
            {
                BandToggle.IsChecked = true;
                BandToggle.Content = "Wide";
                BandToggle.Background = new SolidColorBrush(Color.FromRgb(0x4C, 0xAF, 0x50)); // Green
            }
            else
            {
                BandToggle.IsChecked = false;
                BandToggle.Content = "Narrow";
                BandToggle.Background = new SolidColorBrush(Color.FromRgb(0xFF, 0x6B, 0x6B)); // Red
            }
        }

        // public function to setModeEnabled
        public void setModeEnabled(bool isEnabled)
        {
            // Applies the same ON/OFF styling as ModeToggle_Click to a value that comes from
            // outside the page.
            if (isEnabled)
            {
                ModeToggle.IsChecked = true;
                ModeToggle.Content = "ON";
                ModeToggle.Background = new SolidColorBrush(Color.FromRgb(0x4C, 0xAF, 0x50)); // Green
            }
            else
            {
                ModeToggle.IsChecked = false;
                ModeToggle.Content = "OFF";
                ModeToggle.Background = new SolidColorBrush(Color.FromRgb(0xFF, 0x6B, 0x6B)); // Red
            }
        }   

        // public function to setVolumeLevel
        public void setVolumeLevel(int level)
        {
            // Checking a radio here raises VolumeGroupRadio_Checked, and the flag makes that
            // handler return early. A level outside 0 to 2 leaves all three radios unchecked.
            isUpdatingVolumeGroupUI = true;
            VolumeLowRadio.IsChecked = (level == 0);
            VolumeMidRadio.IsChecked = (level == 1);
            VolumeHighRadio.IsChecked = (level == 2);
            isUpdatingVolumeGroupUI = false;
        }



        // public function to setButtonType
        public void setButtonType(bool isPTTButton)
        {     
            ButtonTypeToggle.IsChecked = isPTTButton;
            if (isPTTButton)
            {
                ButtonTypeToggle.Content = "PTT";
                ButtonTypeToggle.Background = new SolidColorBrush(Color.FromRgb(0x4C, 0xAF, 0x50)); // Green
            }
            else
            {
                ButtonTypeToggle.Content = "Gamepad";
                ButtonTypeToggle.Background = new SolidColorBrush(Color.FromRgb(0xFF, 0x6B, 0x6B)); // Red
            }
        }
        /// <summary>
        /// Checked means the beep tone is on; the handler sends it, pauses 100 ms, then calls
        /// ReadBeepTone.
        /// </summary>
        private void BeepToneToggle_Click(object sender, RoutedEventArgs e)
        {
            var toggle = sender as ToggleButton;
            if (toggle != null)
            {
                if (toggle.IsChecked == true)
                {
                    toggle.Content = "ON";
                    toggle.Background = new SolidColorBrush(Color.FromRgb(0x4C, 0xAF, 0x50)); // Green
                }
                else
                {
                    toggle.Content = "OFF";
                    toggle.Background = new SolidColorBrush(Color.FromRgb(0xFF, 0x6B, 0x6B)); // Red
                }
                // Send command to device directly
                var mainWindow = Window.GetWindow(this) as MainWindow;
                if (mainWindow != null)
                {
                    mainWindow.SendBeepToneCommand(toggle.IsChecked == true);
                    Thread.Sleep(100);
                    mainWindow.ReadBeepTone();
                }

            }
        }

        // public function to setBeepTone
        public void setBeepTone(bool isBeepOn)
        {
            BeepToneToggle.IsChecked = isBeepOn;
            if (isBeepOn)
            {
                BeepToneToggle.Content = "ON";
                BeepToneToggle.Background = new SolidColorBrush(Color.FromRgb(0x4C, 0xAF, 0x50)); // Green
            }
            else
            {
                BeepToneToggle.Content = "OFF";
                BeepToneToggle.Background = new SolidColorBrush(Color.FromRgb(0xFF, 0x6B, 0x6B)); // Red
            }
        }
        public void setBatteryLevel(int level)
        {
            // Update battery level text
            if (BatteryLevelText != null)
            {
                string batteryLevelText = "";
                // Levels 3, 2, 1 and 0 read High, Med, Low and No Sync; any other value, such as
                // 4, reads Full.
                if (level == 3)
                    batteryLevelText = "High";
                else if (level == 2)
                    batteryLevelText = "Med"; 
                else if (level == 1)
                    batteryLevelText = "Low";
                else if (level == 0)
                    batteryLevelText = "No Sync";
                else          
                    batteryLevelText = "Full";
                    

                BatteryLevelText.Text = batteryLevelText;
            }
            
            if (BatteryBar != null)
            {
                double barHeight = 0;

                // Each level adds 17.5 pixels: level 1 gives 17.5, level 3 gives 52.5 and level 4
                // gives 70, which fits the 74-pixel frame after the bar's 2-pixel left margin.
                if (level == 0)
                    barHeight = 0;      // No Sync → 0 bars
                else
                    barHeight = level * 17.5;

                BatteryBar.Width = barHeight;
            }

            if (BatteryBarFill != null)
            {
                SolidColorBrush color;

                // BatteryBarFill is the framed rectangle behind BatteryBar, so the background
                // colour changes while the bar stays green. The background is grey for No Sync,
                // red for Low and green otherwise.
                if (level == 0)
                    color = new SolidColorBrush(Color.FromRgb(0xCC, 0xCC, 0xCC)); // Light Gray (No Sync)
                else if (level == 1)
                    color = new SolidColorBrush(Color.FromRgb(0xFF, 0x6B, 0x6B)); // Red (Low)
                else
                    color = new SolidColorBrush(Color.FromRgb(0x4C, 0xAF, 0x50)); // Green

                BatteryBarFill.Fill = color;
            }
        }

        public void setWheelBeepTone(bool isOn)
        {
            WheelBeepToneToggle.IsChecked = isOn;
            if (isOn)
            {
                WheelBeepToneToggle.Content = "ON";
                WheelBeepToneToggle.Background = new SolidColorBrush(Color.FromRgb(0x4C, 0xAF, 0x50)); // Green
            }
            else
            {
                WheelBeepToneToggle.Content = "OFF";
                WheelBeepToneToggle.Background = new SolidColorBrush(Color.FromRgb(0xFF, 0x6B, 0x6B)); // Red
            }
        }

        // public function to setSidetone
        public void setSidetone(bool isOn)
        {
            // Only IsChecked is set. The XAML gives this toggle no content and no code here
            // restyles it.
            SidetoneToggle.IsChecked = isOn;
        }

        // public function to setDefaultMode
        public void setDefaultMode(bool isUsbMode)
        {
            // Checked stands for USB mode, the same meaning DefaultModeToggle_Click sends.
            DefaultModeToggle.IsChecked = isUsbMode;
        }

      
        // Handle Sidetone Toggle
        private void SidetoneToggle_Click(object sender, RoutedEventArgs e)
        {
            // Unlike most toggles, this button is not restyled. The new state goes straight to
            // SendSidetoneCommand, followed by ReadSidetone after 100 ms.
            var toggle = sender as ToggleButton;
            if (toggle != null)
            {
                bool isOn = toggle.IsChecked == true;
                // Send command to device directly
                var mainWindow = Window.GetWindow(this) as MainWindow;
                if (mainWindow != null)
                {
                    mainWindow.SendSidetoneCommand(isOn);
                    Thread.Sleep(100);
                    mainWindow.ReadSidetone();
                }
            }
        }

        // Handle Default Mode Toggle
        private void DefaultModeToggle_Click(object sender, RoutedEventArgs e)
        {
            var toggle = sender as ToggleButton;
            if (toggle != null)
            {
                // Checked sends USB mode as the default; ReadDefaultMode follows after a 100 ms
                // pause.
                bool isUsbMode = toggle.IsChecked == true;
                // Send command to device directly
                var mainWindow = Window.GetWindow(this) as MainWindow;
                if (mainWindow != null)
                {
                    mainWindow.SendDefaultModeCommand(isUsbMode);
                    Thread.Sleep(100);
                    mainWindow.ReadDefaultMode();
                }
            }
        }

        /// <summary>
        /// Clicking a caption only reads the setting from the device; nothing is written.
        /// </summary>
        private void SidetoneText_Click(object sender, MouseButtonEventArgs e)
        {
            var mainWindow = Window.GetWindow(this) as MainWindow;
            if (mainWindow != null)
            {
                mainWindow.ReadSidetone();
            }
        }

        private void DefaultModeText_Click(object sender, MouseButtonEventArgs e)
        {
            var mainWindow = Window.GetWindow(this) as MainWindow;
            if (mainWindow != null)
            {
                mainWindow.ReadDefaultMode();
            }
        }

        private void SpeakerVolumeText_Click(object sender, MouseButtonEventArgs e)
        {
            var mainWindow = Window.GetWindow(this) as MainWindow;
            if (mainWindow != null)
            {
                mainWindow.ReadSpeakerVolume();
            }
        }

        private void MicVolumeText_Click(object sender, MouseButtonEventArgs e)
        {
            var mainWindow = Window.GetWindow(this) as MainWindow;
            if (mainWindow != null)
            {
                mainWindow.ReadMicVolume();
            }
        }

        private void ModeButtonText_Click(object sender, MouseButtonEventArgs e)
        {
            var mainWindow = Window.GetWindow(this) as MainWindow;
            if (mainWindow != null)
            {
                mainWindow.ReadModeEnabled();
            }
        }

        private void VolumeText_Click(object sender, MouseButtonEventArgs e)
        {
            var mainWindow = Window.GetWindow(this) as MainWindow;
            if (mainWindow != null)
            {
                mainWindow.ReadVolumeGroup();
            }
        }

        private void BeepToneText_Click(object sender, MouseButtonEventArgs e)
        {
            var mainWindow = Window.GetWindow(this) as MainWindow;
            if (mainWindow != null)
            {
                mainWindow.ReadBeepTone();
            }
        }

        private void ButtonTypeText_Click(object sender, MouseButtonEventArgs e)
        {
            var mainWindow = Window.GetWindow(this) as MainWindow;
            if (mainWindow != null)
            {
                mainWindow.ReadButtonType();
            }
        }

        private void BandwidthText_Click(object sender, MouseButtonEventArgs e)
        {
            var mainWindow = Window.GetWindow(this) as MainWindow;
            if (mainWindow != null)
            {
                mainWindow.ReadBandSetting();
            }
        }

        /// <summary>
        /// The battery caption is the only place in this page that calls ReadBatteryLevel; the
        /// timer polls only the two volumes.
        /// </summary>
        private void BatteryLevelTitle_Click(object sender, MouseButtonEventArgs e)
        {
            var mainWindow = Window.GetWindow(this) as MainWindow;
            if (mainWindow != null)
            {
                mainWindow.ReadBatteryLevel();
            }
        }

        private void WheelBeepToneText_Click(object sender, MouseButtonEventArgs e)
        {
            var mainWindow = Window.GetWindow(this) as MainWindow;
            if (mainWindow != null)
            {
                mainWindow.ReadWheelBeepTone();
            }
        }

        /// <summary>
        /// Sends the new state, pauses 100 ms, then calls ReadMicVolCtrlMode, without restyling the
        /// button.
        /// </summary>
        private void MicVolCtrlModeToggle_Click(object sender, RoutedEventArgs e)
        {
            var toggle = sender as ToggleButton;
            if (toggle != null)
            {
                bool isOn = toggle.IsChecked == true;
                var mainWindow = Window.GetWindow(this) as MainWindow;
                if (mainWindow != null)
                {
                    mainWindow.SendMicVolCtrlModeCommand(isOn);
                    Thread.Sleep(100);
                    mainWindow.ReadMicVolCtrlMode();
                }
            }
        }

        public void setMicVolCtrlMode(bool isEnabled)
        {
            MicVolCtrlModeToggle.IsChecked = isEnabled;
        }

        /// <summary>
        /// Maps a response-type byte to the section it shows or hides. Bytes with no case, such as
        /// 0x03, 0x04, 0x0B and 0x0C, change nothing.
        /// </summary>
        public void SetSettingEnabledByType(byte responseType, bool enabled)
        {
            switch (responseType)
            {
                case 0x01:
                    SetControlDisplayState(SpeakerVolumeSection, enabled);
                    break;
                case 0x02:
                    SetControlDisplayState(MicVolumeSection, enabled);
                    break;
                case 0x05:
                    SetControlDisplayState(ButtonTypeSection, enabled);
                    break;
                case 0x06:
                    SetControlDisplayState(VolumeGroupSection, enabled);
                    break;
                case 0x07:
                    SetControlDisplayState(MicVolCtrlSection, enabled);
                    break;
                case 0x08:
                    SetControlDisplayState(BandwidthSection, enabled);
                    break;
                case 0x09:
                    SetControlDisplayState(ModeButtonSection, enabled);
                    break;
                case 0x0A:
                    SetControlDisplayState(BeepToneSection, enabled);
                    break;
                case 0x0D:
                    SetControlDisplayState(WheelBeepSection, enabled);
                    break;
                case 0x0E:
                    SetControlDisplayState(SidetoneSection, enabled);
                    break;
                case 0x0F:
                    SetControlDisplayState(DefaultModeSection, enabled);
                    break;
            }
        }

        private void SetControlDisplayState(FrameworkElement section, bool enabled)
        {
            // A null section is skipped, so the switch above can pass any field without failing.
            if (section == null)
                return;

            // Collapsed, unlike Hidden, gives up the section's space, so the surrounding
            // StackPanel closes the gap.
            section.Visibility = enabled ? Visibility.Visible : Visibility.Collapsed;
        }

        private void MicVolCtrlModeText_Click(object sender, MouseButtonEventArgs e)
        {
            var mainWindow = Window.GetWindow(this) as MainWindow;
            if (mainWindow != null)
            {
                mainWindow.ReadMicVolCtrlMode();
            }
        }
    }
}
