/*
 * The code-behind for a message window with a main title, a subtitle and one or two buttons.
 * Callers set the texts, subscribe to the click events and call Popup or PopupModally. Each show
 * recomputes the layout from the current texts: the window shrinks when the subtitle is empty, and
 * the left button is centred when the right button's text is empty. Nothing here closes the
 * window, so the click handlers must do it.
 */
using System;





using System.Windows;

using System.Windows.Controls;



using System.Windows.Input;







namespace OddishClientLib.Ui

{
    /// <summary>

    /// MessageBoxWindow.xaml 的交互逻辑

    /// </summary>

    public partial class MessageBoxWindow : Window

    {

        private double designedWindowHeightWithSubtitle;

        private HorizontalAlignment designedLeftButtonHorizontalAlignment;

        private double designedLeftButtonLeftMargin;

        public event EventHandler LeftButtonClick;

        public event EventHandler RightButtonClick;



        public string WindowTitle

        {

            set { this.Title = value; }

        }

        public string MainTitle

        {

            set { this.mainTitleLabel.Content = value; }

        }

        public string Subtitle

        {

            set { this.subtitleLabel.Content = value; }

        }

        public string LeftButtonText

        {

            set { this.leftButtonTextBlock.Text = value; }

        }

        public string RightButtonText

        {

            set { this.rightButtonTextBlock.Text = value; }

        }



        public MessageBoxWindow()

        {

            InitializeComponent();

            this.ResizeMode = ResizeMode.NoResize;

            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;



            // The XAML sizes are captured once here so that AdjustLayout can restore them after an
            // earlier show has changed them.
            designedWindowHeightWithSubtitle = this.Height;

            designedLeftButtonHorizontalAlignment = this.leftButton.HorizontalAlignment;

            designedLeftButtonLeftMargin = this.leftButton.Margin.Left;

        }



        public void Popup()

        {

            ShowPopup(false);

        }



        public void PopupModally()

        {

            ShowPopup(true);

        }



        private void ShowPopup(bool modally)

        {

            // BeginInvoke queues the show on the window's UI thread, so any thread can call this,
            // and it returns at once even in the modal case.
            this.Dispatcher.BeginInvoke(new Action(() =>

            {

                // ShowDialog on a window that is already visible throws InvalidOperationException,
                // so a second popup request is dropped.
                if (this.IsVisible)

                {

                    return;

                }



                AdjustLayout();



                if (modally)

                    ShowDialog();

                else

                    Show();



            }));

        }



        private void AdjustLayout()

        {

            AdjustWindowHeight();

            AdjustButtons();

        }



        private void AdjustWindowHeight()

        {

            // For example, a Subtitle of "" gives a fixed height of 230, and any other content
            // restores the XAML height.
            if (subtitleLabel.Content.Equals(string.Empty))

            {

                this.Height = 230;

            }

            else

            {

                this.Height = designedWindowHeightWithSubtitle;

            }

        }



        private void AdjustButtons()

        {

            // Thickness is a struct, so this is a copy, and the change takes effect only when it
            // is assigned back at the end.
            Thickness leftButtonMargin = leftButton.Margin;

            if (IsRightButtonVisible())

            {

                rightButton.Visibility = System.Windows.Visibility.Visible;

                leftButton.HorizontalAlignment = designedLeftButtonHorizontalAlignment;

                leftButtonMargin.Left = designedLeftButtonLeftMargin;

            }

            else

            {

                rightButton.Visibility = System.Windows.Visibility.Hidden;

                leftButton.HorizontalAlignment = HorizontalAlignment.Center;

                leftButtonMargin.Left = 0;

            }

            leftButton.Margin = leftButtonMargin;

        }



        /// <summary>
        /// Handlers receive the original sender and mouse arguments; with none subscribed, the
        /// click does nothing.
        /// </summary>
        private void OnLeftButtonClick(object sender, MouseButtonEventArgs e)

        {

            if (LeftButtonClick != null)

            {

                LeftButtonClick(sender, e);

            }

        }



        private void OnRightButtonClick(object sender, MouseButtonEventArgs e)

        {

            if (RightButtonClick != null)

            {

                RightButtonClick(sender, e);

            }

        }



        private void OnCloseButtonClick(object sender, MouseButtonEventArgs e)

        {

            // The close button raises RightButtonClick when two buttons are shown and
            // LeftButtonClick on a one-button box.
            if (IsRightButtonVisible())

            {

                RightButtonClick?.Invoke(sender, e);

                return;

            }

            LeftButtonClick?.Invoke(sender, e);

        }



        /// <summary>
        /// This decides by the text, not by Visibility, so it gives the right answer before
        /// AdjustButtons has run.
        /// </summary>
        private bool IsRightButtonVisible()

        {

            return !rightButtonTextBlock.Text.Equals(string.Empty);

        }



        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)

        {

            // Presses on the buttons are left to those buttons; a press anywhere else drags the
            // window. DragMove throws InvalidOperationException if the left button is no longer
            // down, and that is ignored.
            if (!closeButton.IsMouseOver && !leftButton.IsMouseOver && !rightButton.IsMouseOver)

            {

                try

                {

                    this.DragMove();

                }

                catch

                {

                }

            }

        }

    }

}
