using System;
using System.Linq;
using NorsaLia.Helpers;
using NorsaLia.Resources;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NorsaLia.Services
{
    public static class FunctionsService
    {

        /// <summary>
        /// Shared by every reading call, so only one read-aloud runs at a time; a live, uncancelled
        /// token means reading is in progress.
        /// </summary>
        static CancellationTokenSource speakCToken;

        /// <summary>
        /// Shows share menu on hit of choosing one of the options inside of the share action sheet
        /// </summary>
        public static async Task ShowShareMenu(string textToShare, Page page)
        {
            var action = await page.DisplayActionSheet(AppResources.Share_Title, AppResources.Dialog_Cancel, null, AppResources.Share_CopyText, AppResources.Share_SendSms, AppResources.Share_SendEmail, AppResources.Share_SendToApp);
            // Null comes back when the sheet is dismissed without a choice.
            if (action == null) return;

            // The choice is matched by its localized label, so the labels passed to the sheet and
            // these comparisons must stay the same resource strings.
            if (action.Equals(AppResources.Share_CopyText))
            {
                await CopyText(textToShare);
            }
            else if (action.Equals(AppResources.Share_SendSms))
            {
                await SendSms(textToShare);
            }
            else if (action.Equals(AppResources.Share_SendEmail))
            {
               await SendEmail(AppResources.Share_CopyrightText, textToShare);
            }
            else if (action.Equals(AppResources.Share_SendToApp))
            {
                await ShareTextWithApps(AppResources.Share_SendToApp, textToShare);
            }
        }

        /// <summary>
        /// Copies text to clipboard
        /// </summary>
        /// <param name="text">The text to copy</param>
        public static async Task CopyText(string text)
        {
            await Clipboard.SetTextAsync(text);
        }

        /// <summary>
        /// Sends sms with the given text as message
        /// </summary>
        /// <param name="text">The text to send</param>
        public static async Task SendSms(string text)
        {
            // FeatureNotSupportedException gets a user-facing alert; any other failure is dropped
            // without notice.
            try
            {
                var message = new SmsMessage(text, string.Empty);
                await Sms.ComposeAsync(message);
            }
            catch (FeatureNotSupportedException fbsEx)
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Function_NotSupportedTitle, AppResources.Function_NotSupportedBody, AppResources.Dialog_OK);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Sends email with the given text as message
        /// </summary>
        /// <param name="text">The text to send</param>
        public static async Task SendEmail(string subject, string text)
        {
            try
            {
                var message = new EmailMessage
                {
                    Subject = subject,
                    Body = text
                };
                await Email.ComposeAsync(message);
            }
            catch (FeatureNotSupportedException fbsEx)
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Function_NotSupportedTitle, AppResources.Function_NotSupportedBody, AppResources.Dialog_OK);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Opens shareapp with the specific text
        /// </summary>
        /// <param name="title">Title of share app</param>
        /// <param name="text">The text to share</param>
        public static async Task ShareTextWithApps(string title, string text)
        {
            await Share.RequestAsync(new ShareTextRequest
            {
                Text = text,
                Title = title
            });
        }

        /// <summary>
        /// Gets the url to open the calendar online on the frontend
        /// </summary>
        public static string GetCalendarOnlineURL(int calendarId, DateTime? date = null)
        {
            if (date.HasValue)
            {
                // Example: id 7 and 3 March 2024 give "{base}/7/date/2024-03-03".
                return string.Format("{0}/{1}/date/{2}", Constants.ApiCalendarOnlineUrl, calendarId, date.Value.ToString("yyyy-MM-dd"));
            }
            else
            {
                return string.Format("{0}/{1}", Constants.ApiCalendarOnlineUrl, calendarId);
            }
        }

        /// <summary>
        /// reads the text out from textview
        /// </summary>
        public static async Task StartStopReadingAsync(string textToRead, Button button, string langCode)
        {
            // A second call while reading acts as stop: it cancels the token and lets the device
            // sleep again; the icon is reset by the first call once SpeakAsync returns.
            if (speakCToken != null && !speakCToken.IsCancellationRequested)
            {
                speakCToken.Cancel();
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    // stop KeepScreenOn
                    DeviceDisplay.KeepScreenOn = false;
                });
            }
            else
            {
                if (!string.IsNullOrEmpty(textToRead))
                {
                    // Locales are matched on the two-letter language part only, so "de-DE" is cut
                    // to "de".
                    if (langCode.Length > 2)
                    {
                        langCode = langCode.Substring(0, 2);
                    }

                    // The token is created before the locale lookup, so a call made during the
                    // lookup or during SpeakAsync finds it live and cancels.
                    var cToken = speakCToken = new CancellationTokenSource();
                    var locales = await TextToSpeech.GetLocalesAsync();

                    // Contains, not equality, so "de" also matches a locale language like "de-AT";
                    // the first match wins.
                    var locale = locales.FirstOrDefault(i => i.Language.Contains(langCode.ToLower()));
                    if (locale != null)
                    {
                        SpeechOptions options = new SpeechOptions()
                        {
                            Volume = 1.0f,
                            Pitch = 1.0f,
                            Locale = locale
                        };

                        // UI and display properties are changed on the main thread because this
                        // method may resume off it after the awaited locale lookup.
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            // use stop icon
                            if (button != null)
                            {
                                button.Text = "\uF28B";
                                button.SetAppThemeColor(Label.TextColorProperty, Xamarin.Forms.Color.Black, Xamarin.Forms.Color.White);
                            }

                            // and set KeepScreenOn
                            DeviceDisplay.KeepScreenOn = true;

                        });

                        DependencyService.Get<IAudioFunctions>().SetAudioOnBackground(true);

                        await TextToSpeech.SpeakAsync(textToRead, options, cancelToken: cToken.Token);
                        // A reading started after this one was stopped owns the token and the
                        // icon now.
                        if (speakCToken != cToken)
                            return;
                        // Cancels the token after a natural finish as well, so IsReading turns
                        // false and the next call starts reading instead of stopping.
                        StopReading();
                        MainThread.BeginInvokeOnMainThread(() =>
                        {
                            // remove KeepScreenOn
                            DeviceDisplay.KeepScreenOn = false;

                            // and use play icon
                            if (button != null)
                            {
                                button.Text = "\uF144";
                                button.SetAppThemeColor(Label.TextColorProperty, Xamarin.Forms.Color.Black, Xamarin.Forms.Color.White);
                            }

                        });
                    }
                    else
                    {
                        // Nothing is read, so the next call starts reading instead of stopping.
                        cToken.Cancel();
                        await Application.Current.MainPage.DisplayAlert(AppResources.Function_SpeechOutputNotSupportedTitle, AppResources.Function_SpeechOutputNotSupportedBody, AppResources.Dialog_OK);
                    }
                }
            }
        }

        public static void StopReading()
        {
            if (speakCToken != null && !speakCToken.IsCancellationRequested)
            {
                speakCToken.Cancel();
            }
        }

        public static bool IsReading()
        {
            if (speakCToken != null && !speakCToken.IsCancellationRequested)
            {
                return true;
            }
            else
                return false;
        }
    }
}
