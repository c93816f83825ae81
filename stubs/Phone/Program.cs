// The phone's stand-in: starts the real NorsaLia.App as its Android head would, prints the screen
// as text and takes typed commands in place of taps.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using NorsaLia;
using NorsaLia.Localization;
using NorsaLia.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    public class Program
    {
        const string Help = @"Commands:
  N            tap button or toolbar item N, or toggle switch N
  N text       type text into search bar N, or set date picker N (yyyy-MM-dd) or time picker N (HH:mm)
  tab N        switch to tab N
  back         go back
  sleep        send the app to the background
  resume       bring it back
  timezone Z   move the phone to time zone Z (e.g. Etc/GMT-14), so its clock shows another day
  notifications  list the scheduled notifications
  help         this text
  quit         leave";

        readonly MainLoop loop = new MainLoop();
        readonly Screen screen = new Screen();
        readonly Queue<(string text, List<string> answers, Action<int> answer)> dialogs = new Queue<(string, List<string>, Action<int>)>();
        Application app;
        Page shown;

        public static void Main()
        {
            new Program().Run(Console.In);
        }

        void Run(TextReader input)
        {
            SynchronizationContext.SetSynchronizationContext(loop);
            var dataFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify);
            Directory.CreateDirectory(dataFolder);

            // What Forms.Init and the Android head do before LoadApplication.
            Device.PlatformServices = new PlatformServices(loop);
            Device.Info = new PhoneDeviceInfo();
            // Always the phone idiom here, where Forms on Android picks the tablet idiom for a
            // wide enough screen.
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            DependencyService.Register<ILocalize, Localize>();
            DependencyService.Register<ILocalNotification, LocalNotification>();
            DependencyService.Register<IAudioFunctions, AudioFunctions>();
            Xamarin.Essentials.Platform.Init(dataFolder);
            Xamarin.Essentials.VersionTracking.Track();
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) => Alert(alert));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, sheet) => ActionSheet(sheet));

            loop.AfterWork = UpdateShown;
            app = new App();
            app.SendStart();
            Settle();

            string line;
            while ((line = Prompt(input)) != null)
            {
                line = line.Trim();
                if (line == "quit")
                    break;
                Command(line);
                Settle();
            }
            Settle(print: false);
            Environment.Exit(0);
        }

        string Prompt(TextReader input)
        {
            Console.Write("> ");
            return input.ReadLine();
        }

        /// <summary>
        /// Waits for the work under way, then prints the screen and the dialog that waits.
        /// </summary>
        void Settle(bool print = true)
        {
            loop.RunUntilIdle(() => dialogs.Count + Xamarin.Essentials.Platform.Waiting);
            UpdateShown();
            if (!print)
                return;
            Console.WriteLine(screen.Render(Tabs, shown));
            if (dialogs.Count > 0)
            {
                var dialog = dialogs.Peek();
                Console.WriteLine(dialog.text);
                for (int i = 0; i < dialog.answers.Count; i++)
                    Console.WriteLine("  " + (i + 1) + ") " + dialog.answers[i]);
            }
        }

        TabbedPage Tabs => (TabbedPage)app.MainPage;

        Page Top
        {
            get
            {
                var tab = Tabs.CurrentPage;
                return tab is NavigationPage navigation ? navigation.CurrentPage : tab;
            }
        }

        /// <summary>
        /// The page shown gets Appearing and the one it replaces Disappearing, as the platform's
        /// renderers send them.
        /// </summary>
        void UpdateShown()
        {
            var top = Top;
            if (top == shown)
                return;
            // Forms sets IsPlatformEnabled as renderers are made for pages; with no renderers it
            // is set here only for the tabbed page, its current tab and the top page.
            foreach (var page in new Page[] { Tabs, Tabs.CurrentPage, top })
                page.IsPlatformEnabled = true;
            var previous = shown;
            shown = top;
            if (previous != null)
                ((IPageController)previous).SendDisappearing();
            ((IPageController)top).SendAppearing();
        }

        void Alert(AlertArguments alert)
        {
            var answers = new List<string>();
            if (alert.Accept != null)
                answers.Add(alert.Accept);
            answers.Add(alert.Cancel);
            dialogs.Enqueue(("ALERT " + alert.Title + ": " + alert.Message, answers, i => alert.SetResult(alert.Accept != null && i == 0)));
        }

        void ActionSheet(ActionSheetArguments sheet)
        {
            var answers = sheet.Buttons.ToList();
            if (sheet.Destruction != null)
                answers.Add(sheet.Destruction);
            if (sheet.Cancel != null)
                answers.Add(sheet.Cancel);
            dialogs.Enqueue(("SHEET " + sheet.Title, answers, i => sheet.SetResult(answers[i])));
        }

        void Command(string line)
        {
            var parts = line.Split(' ', 2);
            if (dialogs.Count > 0)
            {
                var dialog = dialogs.Peek();
                if (int.TryParse(line, out int answer) && answer >= 1 && answer <= dialog.answers.Count)
                {
                    dialogs.Dequeue();
                    dialog.answer(answer - 1);
                }
                else
                {
                    Console.WriteLine("Answer with 1 to " + dialog.answers.Count + ".");
                }
                return;
            }

            if (int.TryParse(parts[0], out int number))
            {
                if (number >= 1 && number <= screen.Controls.Count)
                    loop.Post(_ => screen.Controls[number - 1](parts.Length > 1 ? parts[1] : null), null);
                else
                    Console.WriteLine("No element " + number + ".");
                return;
            }

            switch (parts[0])
            {
                case "tab":
                    if (parts.Length > 1 && int.TryParse(parts[1], out int tab) && tab >= 1 && tab <= Tabs.Children.Count)
                        loop.Post(_ => Tabs.CurrentPage = Tabs.Children[tab - 1], null);
                    else
                        Console.WriteLine("No tab " + (parts.Length > 1 ? parts[1] : "") + ".");
                    break;
                case "back":
                    // The page is popped directly, where the Android back button first goes
                    // through SendBackButtonPressed, so here a page's OnBackButtonPressed has no
                    // say.
                    if (shown.Navigation.NavigationStack.Count > 1)
                        loop.Post(async _ => await shown.Navigation.PopAsync(), null);
                    else
                        Console.WriteLine("Nothing to go back to.");
                    break;
                case "sleep":
                    loop.Post(_ => app.SendSleep(), null);
                    break;
                case "resume":
                    loop.Post(_ => app.SendResume(), null);
                    break;
                case "timezone":
                    Environment.SetEnvironmentVariable("TZ", parts.Length > 1 ? parts[1] : null);
                    TimeZoneInfo.ClearCachedData();
                    Console.WriteLine("[phone] now " + DateTime.Now.ToString("yyyy-MM-dd HH:mm"));
                    break;
                case "notifications":
                    var notifications = ((LocalNotification)DependencyService.Get<ILocalNotification>()).ByTime();
                    Console.WriteLine(notifications.Count + " notifications");
                    foreach (var n in notifications)
                        Console.WriteLine(n.FireDate.ToString("yyyy-MM-dd HH:mm") + " | " + n.Title + " | " + n.Subtitle + " | " + n.Body);
                    break;
                case "help":
                    Console.WriteLine(Help);
                    break;
                default:
                    Console.WriteLine("Unknown command; type help.");
                    break;
            }
        }
    }
}
