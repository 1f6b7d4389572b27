/*
 * Drives the app through the console phone: each test clears the saved settings, starts the app on
 * its main page, types lines as the user's taps and date picks, then checks named elements, the
 * saved period start and the printed text. Start points Console output at a StringWriter before
 * starting, so message boxes, mail and browser lines end up in the text it returns. The phone, the
 * settings dictionary and the Dispatcher queue are all static and shared, which is why the tests
 * live in one class that xUnit runs one test at a time.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone;
using Microsoft.Phone.Controls;
using Xunit;

namespace PregCalc.Tests
{
    // One class, as the tests share the one UI queue.
    public class PhoneTests
    {
        /// <summary>
        /// Exactly ten weeks before today. Week numbering starts at one on day zero, so this day
        /// falls in the 11th week.
        /// </summary>
        static readonly DateTime weeksAgo10 = DateTime.Today.AddDays(-70);

        // Starts the phone with that period start saved, types the lines and returns what it printed.
        static string Start(DateTime? saved, params string[] lines)
        {
            StringWriter printed = new StringWriter();
            Console.SetOut(printed);
            // ApplicationSettings is one static instance that is loaded only once. Without this
            // clear, a date saved by an earlier test, or by an earlier Start in the same test,
            // would carry over.
            IsolatedStorageSettings.ApplicationSettings.Clear();
            if (saved != null)
                IsolatedStorageSettings.ApplicationSettings["FirstMenstrDay"] = FileTime(saved.Value);
            // Each call makes a new App, so every Start begins on a fresh main page.
            Phone.Start();
            foreach (string line in lines)
                Phone.Type(line);
            return printed.ToString();
        }

        static string FileTime(DateTime day) => day.ToFileTimeUtc().ToString();
        static object Saved => IsolatedStorageSettings.ApplicationSettings["FirstMenstrDay"];
        static T Find<T>(string name) => (T)Phone.Page.FindName(name);
        static string Tip => Find<TextBlock>("tip1").Text;
        static WebBrowser Browser => Find<WebBrowser>("webBrowser1");
        static string Pick(int daysAgo) => "pick datePicker " + DateTime.Today.AddDays(-daysAgo).ToString("yyyy-MM-dd");
        /// <summary>
        /// The due date is the start plus 280 days, printed in the current culture's short date
        /// format.
        /// </summary>
        static string Born(DateTime start) => " You child should probably born on " + start.AddDays(280).ToShortDateString() + ".";

        [Fact]
        public void StartShowsTheFirstWeekOnTheMainPage()
        {
            Start(null);
            Assert.Same(Phone.App.RootFrame, Application.Current.RootVisual);
            // On day zero, 279 days are left. The count is 280 minus the days passed minus one, so
            // day 70 gives 209 and day 278 gives 1.
            Assert.Equal("Now is the first week." + Born(DateTime.Today) + " 279 days left.", Tip);
        }

        [Fact]
        public void SavedDateIsReadBackAndAFutureOneAsToday()
        {
            Start(weeksAgo10);
            Assert.Equal(weeksAgo10, Find<DatePicker>("datePicker").Value);
            Assert.Equal("Now is the 11th week." + Born(weeksAgo10) + " 209 days left.", Tip);
            Assert.Equal(Visibility.Visible, Find<Grid>("browserGrid").Visibility);
            // With a saved date, the browser grid is shown, and its HTML has the light font on a
            // pink background.
            Assert.Contains("<body style=\"font-family: 'Segoe UI Light'; font-size: small; background: #FFC4CB; \" >", Browser.Html);
            // The week number is passed to the page script. Here it is 11 for a start 70 days ago.
            Assert.Equal("showCurrentWeek(11)", Browser.ScriptCall);

            // A saved start three days ahead is read back as today.
            Start(DateTime.Today.AddDays(3));
            Assert.Equal(DateTime.Today, Find<DatePicker>("datePicker").Value);
        }

        [Fact]
        public void PickedDateIsSavedAndItsWeekShown()
        {
            Start(null, Pick(70));
            // Picking a date saves it at once in the file-time form.
            Assert.Equal(FileTime(weeksAgo10), Saved);
            Assert.StartsWith("Now is the 11th week.", Tip);
        }

        [Fact]
        public void FutureDateIsRefused()
        {
            // The day picked is tomorrow.
            string printed = Start(weeksAgo10, Pick(-1));
            Assert.Contains("message: Please don't set a date in the future.", printed);
            // After the refusal, the picker returns to the old date and the saved value stays
            // unchanged.
            Assert.Equal(weeksAgo10, Find<DatePicker>("datePicker").Value);
            Assert.Equal(FileTime(weeksAgo10), Saved);
        }

        [Fact]
        public void ConceptionDateCountsFromTwoWeeksBefore()
        {
            // Choosing conception moves the saved start 14 days earlier, to 84 days ago: 12 full
            // weeks, so the 13th week. The trip to About and back shows the main page again, so it
            // reloads.
            Start(null, Pick(70), "tap rbFert", "tap about", "back");
            Assert.Equal(FileTime(weeksAgo10.AddDays(-14)), Saved);
            Assert.StartsWith("Now is the 13th week." + Born(weeksAgo10.AddDays(-14)), Tip);

            // Switching back to the last period restores the picked date itself.
            Phone.Type("tap rbLastMenstr");
            Assert.Equal(FileTime(weeksAgo10), Saved);
        }

        [Fact]
        public void TipNamesTheWeekAndTheDaysLeft()
        {
            Start(null, Pick(7));
            Assert.StartsWith("Now is the second week.", Tip);
            Phone.Type(Pick(14));
            Assert.StartsWith("Now is the third week.", Tip);
            Phone.Type(Pick(278));
            Assert.EndsWith(". 1 day left.", Tip);
            Phone.Type(Pick(280));
            // From day 280 the tip drops the days-left sentence.
            Assert.Equal("Now is the 41th week." + Born(DateTime.Today.AddDays(-280)), Tip);

            // At 294 days the tip panel is collapsed, and the script is called with 100 instead of
            // a week number.
            Phone.Type(Pick(294));
            Assert.Equal(Visibility.Collapsed, Find<StackPanel>("tipText").Visibility);
            Assert.Equal("showCurrentWeek(100)", Browser.ScriptCall);
        }

        [Fact]
        public void AppBarIsOpaqueOnlyWhileItsMenuIsOpen()
        {
            Start(null, "menu open");
            // The bar is fully opaque while its menu is open and half transparent once the menu is
            // closed.
            Assert.Equal(1, Phone.Page.ApplicationBar.Opacity);
            Phone.Type("menu close");
            Assert.Equal(0.5, Phone.Page.ApplicationBar.Opacity);
        }

        [Fact]
        public void AboutOpensFromTheMenuInTheThemesColours()
        {
            Start(null, "tap about");
            // The theme resource starts Collapsed, so the About page uses the dark style: black
            // background, white text.
            Assert.Contains("<body style=\"font-family: 'Segoe UI'; font-size: small; background: black; color: white; \" >", Browser.Html);
            Assert.Equal(Visibility.Collapsed, Find<FrameworkElement>("noBrowserRect").Visibility);

            // The page reads the theme when it is built. After switching to the light theme, About
            // has to be opened again, and then it has no colours.
            Application.Current.Resources["PhoneLightThemeVisibility"] = Visibility.Visible;
            Phone.Type("back");
            Phone.Type("tap about");
            Assert.Contains("<body style=\"font-family: 'Segoe UI'; font-size: small;  \" >", Browser.Html);
        }

        [Fact]
        public void PageScriptSendsFeedbackMailOnEmailInAnyCase()
        {
            string printed = Start(null, "tap about", "notify email", "notify Email", "notify other");
            // Three pieces means two mails: "email" and "Email" each send one, and "other" sends
            // none.
            Assert.Equal(3, printed.Split("mail to feedback@mail.example, subject: Pregnancy Calendar").Length);
        }

        [Fact]
        public void BadgeOpensTheLicence()
        {
            // Tapping the licence badge hands its link to the browser task.
            Assert.Contains("browser: http://creativecommons.org/licenses/by/3.0/", Start(null, "tap about", "tap licenseImage"));
        }

        [Fact]
        public void BackFromAboutShowsTheMainPageWithItsWeek()
        {
            Start(weeksAgo10);
            PhoneApplicationPage main = Phone.Page;
            Phone.Type("tap about");
            Phone.Type("back");
            // Back pops the same page instance off the frame's stack rather than making a new one.
            Assert.Same(main, Phone.Page);
            Assert.StartsWith("Now is the 11th week.", Tip);
        }
    }
}
