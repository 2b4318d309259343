// Stand-in for the phone in a person's hand: the screen facade that tests and the launcher use. It starts the
// app's launcher activity as Android does, shows the screen as text, and taps, types, picks list rows, answers
// dialogs, draws strokes and presses back, each on the UI thread, then waits until the app has settled.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using ActivityAttribute = Android.App.ActivityAttribute;
using Rg.Plugins.Popup.Services;

namespace Xamarin.Forms.Platform.Android
{
    public sealed class Phone
    {
        /// <summary>Where the phone prints what happens outside the screen: dialogs opening and answered, links opened.</summary>
        public static TextWriter Log { get; set; } = Console.Out;

        Phone()
        {
        }

        /// <summary>Starts the activity that [Activity(MainLauncher = true)] marks in the app's assembly.</summary>
        public static Phone Start(Assembly appAssembly) =>
            Start(appAssembly.GetTypes().Single(type => type.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true));

        /// <summary>Starts the activity as Android does: made and created on the UI thread, with no saved state.</summary>
        public static Phone Start(Type activityType)
        {
            MainThread.Current.Crash = null;
            MainThread.Current.Invoke(() =>
            {
                ((global::Android.App.Activity)Activator.CreateInstance(activityType)).Create(null);
                return 0;
            });
            var phone = new Phone();
            phone.Settle();
            return phone;
        }

        /// <summary>The page on top of the screen.</summary>
        public Page Page => MainThread.Current.Invoke(() => Host.Root);

        /// <summary>The screen as text, one element a line.</summary>
        public string Show() => MainThread.Current.Invoke(() => new Screen().Text);

        public void Tap(string textOrName) => Touch(screen => screen.Tap(textOrName));

        public void Type(string name, string text) => Touch(screen => screen.Type(name, text));

        public void Row(int n) => Touch(screen => screen.Row(n));

        /// <summary>A finger drawn across the image editor on the screen, through the points.</summary>
        public void Draw(params Point[] points) => Touch(screen => screen.Draw(points));

        /// <summary>Answers the open dialog with one of its buttons, or keeps the answer for the next dialog.</summary>
        public void Answer(string button) => Act(() => Host.Answer(button));

        /// <summary>
        /// The back button: dismisses the open dialog, else closes the top popup, the open menu or the top modal
        /// page, else goes back in the main page; false when nothing took it (on a phone the app would close).
        /// </summary>
        public bool Back()
        {
            bool taken = true;
            Act(() =>
            {
                var popups = PopupNavigation.Instance.PopupStack;
                var root = Host.Root;
                if (Host.Dialogs.Count > 0)
                {
                    Host.Answer(null);
                }
                else if (popups.Count > 0)
                {
                    if (!popups[popups.Count - 1].SendBackButtonPressed())
                    {
                        PopupNavigation.Instance.PopAsync();
                    }
                }
                else if (root is MasterDetailPage { IsPresented: true } masterDetail)
                {
                    masterDetail.IsPresented = false;
                }
                else if (!root.SendBackButtonPressed())
                {
                    taken = false;
                }
            });
            return taken;
        }

        void Touch(Action<Screen> touch) => Act(() =>
        {
            if (Host.Dialogs.Count > 0)
            {
                throw new InvalidOperationException("a dialog is open: answer it first");
            }
            touch(new Screen());
        });

        void Act(Action action)
        {
            MainThread.Current.Invoke(() =>
            {
                action();
                return 0;
            });
            Settle();
        }

        /// <summary>
        /// Waits until the UI thread has had no work, no async void handler in flight (other than one waiting on an
        /// open dialog) and no timer armed for a tenth of a second, or the timeout has passed; then throws what the
        /// app's code threw on the UI thread and did not catch, if anything.
        /// </summary>
        public void Settle(int timeoutMilliseconds = 15000)
        {
            var clock = Stopwatch.StartNew();
            var quiet = Stopwatch.StartNew();
            // Ten quiet looks in a row as well, so a test thread that a loaded machine leaves asleep for the tenth
            // of a second does not take one look for the whole of it.
            int looks = 0;
            while ((quiet.ElapsedMilliseconds < 100 || looks < 10) && clock.ElapsedMilliseconds < timeoutMilliseconds)
            {
                Thread.Sleep(10);
                looks++;
                if (MainThread.Current.Busy || MainThread.Current.Waiting && Host.Dialogs.Count == 0)
                {
                    quiet.Restart();
                    looks = 0;
                }
            }
            var crash = MainThread.Current.Crash;
            if (crash != null)
            {
                MainThread.Current.Crash = null;
                throw new InvalidOperationException("the app crashed: " + crash.Message, crash);
            }
        }
    }
}
