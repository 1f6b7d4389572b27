/*
 * Tracks the week of pregnancy from a date the user picks and shows it in a web page plus a text
 * tip. On first load the saved date is read from isolated storage, clamped to today and put into
 * the picker. SaveDate moves a fertilization date back 14 days, stores it and sets _fmdDate.
 * ShowText derives the week and due date from _fmdDate, fills the tip and loads the HTML. When
 * loading completes, the page script receives the week.
 */
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Threading;
using System.Threading;
using System.IO;
using System.IO.IsolatedStorage;        // Add this reference for accessing Isolated Storage.
using Microsoft.Xna.Framework;

namespace PregCalc
{
    public partial class MainPage : PhoneApplicationPage
    {
        DateTime _fmdDate;
        /// <summary>
        /// Carries the week from ShowText to LoadCompleted, since the script can only be invoked
        /// after the page loads.
        /// </summary>
        int _weekToShow = 0;

        /// <summary>
        /// Stays false until Loaded has set the picker. Until then SaveDate, ShowText and the radio
        /// handlers do nothing, so picker events raised during setup are not saved.
        /// </summary>
        bool bReady = false;
   
        public MainPage()
        {
            InitializeComponent();
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded runs each time the page is shown; the picker is set only once.
            if (bReady)
                return;

            if (IsolatedStorageSettings.ApplicationSettings.Contains("FirstMenstrDay"))
            {
                // The setting holds a file time as text, written by SaveDate.
                long lDate = long.Parse(IsolatedStorageSettings.ApplicationSettings["FirstMenstrDay"].ToString());

                DateTime d = DateTime.FromFileTimeUtc(lDate);

                if (d > DateTime.Today)
                    d = DateTime.Today;

                datePicker.Value = d;
            }
            else
            {
                datePicker.Value = DateTime.Today;
            }

            // Taken directly from the picker, because SaveDate would return early while bReady is
            // still false.
            _fmdDate = datePicker.Value.Value;

            bReady = true;

            //начинаем поток
            Thread t = new Thread(() =>
            {
                // The delayed call runs on a worker thread. BeginInvoke moves ShowText back to the
                // UI thread, which is required because ShowText touches controls.
                Thread.Sleep(1000);
                Dispatcher.BeginInvoke(() =>
                {
                    ShowText();
                });
            });
            t.Start();
        }

        private void rbFert_Checked(object sender, RoutedEventArgs e)
        {
            if (!bReady)
                return;

            SaveDate();
            ShowText();
        }

        private void datePicker_ValueChanged(object sender, DateTimeValueChangedEventArgs e)
        {
            DateTime d = e.NewDateTime.Value;
            d = new DateTime(d.Year, d.Month, d.Day, 0, 0, 0);

            // The new date is truncated to midnight, so today passes and tomorrow is rejected.
            // Reverting the picker restores the old value before SaveDate stores it.
            if (d > DateTime.Now)
            {
                MessageBox.Show("Please don't set a date in the future.");
                datePicker.Value = e.OldDateTime;
            }

            SaveDate();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            //начинаем поток
            Thread t = new Thread(() =>
            {
                // Runs on every navigation to the page, including a return from About. If bReady
                // is not set yet, ShowText returns early.
                Thread.Sleep(500);
                Dispatcher.BeginInvoke(() =>
                {
                    ShowText();
                });
            });
            t.Start();
        }

        private void rbLastMenstr_Checked(object sender, RoutedEventArgs e)
        {
            if (!bReady)
                return;

            SaveDate();
            ShowText();
        }

        void SaveDate()
        {
            if (!bReady)
                return;

            DateTime d = datePicker.Value.Value;
            d = new DateTime(d.Year, d.Month, d.Day, 0, 0, 0);


            if (rbFert.IsChecked == true)
            {
                // A fertilization date is stored as a menstrual date, so a picked 15 March becomes
                // 1 March.
                d = d.AddDays(-14);
            }

            IsolatedStorageSettings.ApplicationSettings["FirstMenstrDay"] = d.ToFileTimeUtc().ToString();
            IsolatedStorageSettings.ApplicationSettings.Save();

            _fmdDate = d;
        }
        void ShowText()
        {
            if (!bReady)
                return;


            using StreamReader sr = new StreamReader(TitleContainer.OpenStream("Pregnancy.html"));
            string content = sr.ReadToEnd();
            
            string strStyle = "font-family: 'Segoe UI Light'; font-size: small";
            string strColor = "background: #FFC4CB;";
            content = content.Replace("<body", String.Format("<body style=\"{0}; {1} \" ", strStyle, strColor, "color=black; "));

            // in weeks
            int weekNum = 0;

            TimeSpan time = DateTime.Now - _fmdDate;
            // Whole days are divided by 7, then 1 is added. For example, 20 days gives 20/7+1 = 3,
            // and days 0 to 6 give week 1.
            weekNum = ((int)time.TotalDays / 7) + 1;

            // A date seven or more days ahead gives week 0 or less. The method then returns
            // without loading the page.
            if (weekNum < 1)
                return;

            if (weekNum > 42)
            {
                // Past 42 weeks the tip is hidden and 100 is passed to the script as the week.
                weekNum = 100;
                tipText.Visibility = Visibility.Collapsed;
            }
            else
            {
                tipText.Visibility = Visibility.Visible;

                // The due date is 280 days after _fmdDate.
                DateTime dateBorn = _fmdDate.AddDays(280);
                switch (weekNum)
                {
                    case 1:
                        tip1.Text = String.Format("Now is the first week. You child should probably born on {1}.", weekNum, dateBorn.ToShortDateString());
                        break;
                    case 2:
                        tip1.Text = String.Format("Now is the second week. You child should probably born on {1}.", weekNum, dateBorn.ToShortDateString());
                        break;
                    case 3:
                        tip1.Text = String.Format("Now is the third week. You child should probably born on {1}.", weekNum, dateBorn.ToShortDateString());
                        break;
                    default:
                        tip1.Text = String.Format("Now is the {0}th week. You child should probably born on {1}.", weekNum, dateBorn.ToShortDateString());
                        break;
                }



                if (dateBorn > DateTime.Now)
                {
                    // The cast truncates, so 1.9 days left reads "1 day left." and less than a day
                    // reads "0 days left."
                    int days = (int)(dateBorn - DateTime.Now).TotalDays;
                    if (days == 1)
                        tip1.Text += " 1 day left.";
                    else
                        tip1.Text += String.Format(" {0} days left.", days);

                }
            }

            _weekToShow = weekNum;

            webBrowser1.NavigateToString(content);
        }

        private void webBrowser1_LoadCompleted(object sender, NavigationEventArgs e)
        {
            // The page script must define showCurrentWeek. It receives the week as a string.
            webBrowser1.InvokeScript("showCurrentWeek", new string[] { _weekToShow.ToString() });
        }

        private void webBrowser1_Navigated(object sender, NavigationEventArgs e)
        {
            browserGrid.Visibility = Visibility.Visible;
        }

        private void ApplicationBarMenuItem_Click(object sender, EventArgs e)
        {
            this.NavigationService.Navigate(new Uri("/About.xaml", UriKind.Relative));
        }

        private void ApplicationBar_StateChanged(object sender, Microsoft.Phone.Shell.ApplicationBarStateChangedEventArgs e)
        {
            // The bar is fully opaque only while its menu is open, and half transparent otherwise.
            if (e.IsMenuVisible)
                ApplicationBar.Opacity = 1;
            else
                ApplicationBar.Opacity = 0.5;
        }
    }
}
