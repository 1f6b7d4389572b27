/*
 * Shows a bundled HTML page in a web browser control, restyled to match the phone theme. On load
 * the page's body tag gets an inline font style, plus a black background and white text when the
 * dark theme is active. A placeholder rectangle is hidden once the content finishes loading. A
 * script notification of "email" opens an email compose task, and tapping the image opens the
 * license page in the phone browser.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Xna.Framework;

namespace PregCalc
{
    public partial class About : PhoneApplicationPage
    {
        public About()
        {
            InitializeComponent();
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            using StreamReader sr = new StreamReader(TitleContainer.OpenStream("About.html"));
            string content = sr.ReadToEnd();

            string strStyle = "font-family: 'Segoe UI'; font-size: small";
            // The light-theme resource is Visible only under the light theme, so any other value
            // selects the dark colours.
            bool bLightThemeSelected = (Visibility)Application.Current.Resources["PhoneLightThemeVisibility"] == System.Windows.Visibility.Visible;
            // Every "<body" occurrence becomes "<body style=\"...\" ", merging the font and
            // optional colours into one style attribute.
            content = content.Replace("<body", String.Format("<body style=\"{0}; {1} \" ", strStyle, bLightThemeSelected ? "" : "background: black; color: white;"));

            webBrowser1.NavigateToString(content);

            // Taken off first, as Loaded runs each time the page is shown.
            webBrowser1.ScriptNotify -= new EventHandler<NotifyEventArgs>(webBrowser1_ScriptNotify);
            webBrowser1.ScriptNotify += new EventHandler<NotifyEventArgs>(webBrowser1_ScriptNotify);
        }

        private void webBrowser1_LoadCompleted(object sender, NavigationEventArgs e)
        {
            noBrowserRect.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void webBrowser1_ScriptNotify(object sender, NotifyEventArgs e)
        {
            // Lower-casing makes "Email" match too; any other value is ignored.
            if (e.Value.ToLower() == "email")
            {
                Microsoft.Phone.Tasks.EmailComposeTask ec = new Microsoft.Phone.Tasks.EmailComposeTask();
                ec.Subject = "Pregnancy Calendar";
                ec.To = "feedback@mail.example";
                ec.Show();
            }
        }

        private void Image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Microsoft.Phone.Tasks.WebBrowserTask wb = new Microsoft.Phone.Tasks.WebBrowserTask();
            wb.URL = "http://creativecommons.org/licenses/by/3.0/";
            wb.Show();
        }
    }
}
