/*
 * Page helpers for user feedback: notifications, warning and error alerts with sound and
 * vibration, yes/no questions, and a busy guard around actions. Each helper moves its UI work onto
 * the main thread and gets the platform INotification service through DependencyService. Overloads
 * without a title use the page's Title.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Garnovo.BarcodeClient.Views
{
    public static class PageExtensionMethods
    {
        // static methods

        public static async Task ShowNotification(this Page page, string message)
        {
            // Showing the notification through InvokeOnMainThreadAsync lets callers await this
            // from background code; the task completes once Show has returned.
            await Task.Run(async () =>
            {
                await Device.InvokeOnMainThreadAsync(() =>
                {
                    DependencyService.Get<INotification>().Show(message);
                });
            });
        }
        public static async Task ShowNotification(this Page page, string message, bool isWarning)
        {
            await Task.Run(async () =>
            {
                await Device.InvokeOnMainThreadAsync(() =>
                {
                    DependencyService.Get<INotification>().Show(message, isWarning);
                });
            });
        }
        public static async Task ShowInformation(this Page page, string message)
        {
            await ShowInformation(page, page.Title, message);
        }
        public static async Task ShowInformation(this Page page, string title, string message)
        {
            await Task.Run(async () =>
            {
                await Device.InvokeOnMainThreadAsync(() =>
                {
                    DependencyService.Get<INotification>().Show(title + ": " + message);
                });
            });
        }
        public static async Task ShowWarning(this Page page, string message)
        {
            await ShowWarning(page, page.Title, message);
        }
        /// <summary>
        /// The notification service is resolved before switching threads. Because DisplayAlert is
        /// awaited inside the main-thread call, the task finishes only after the user dismisses the
        /// alert.
        /// </summary>
        public static async Task ShowWarning(this Page page, string title, string message)
        {
            var notification = DependencyService.Get<INotification>();
            await Task.Run(async () =>
            {
                await Device.InvokeOnMainThreadAsync(async () =>
               {
                   notification.PlayWarning();
                   notification.VibrateWarning();

                   await page.DisplayAlert(title, message, "OK");
               });
            });
        }
        /// <summary>
        /// FormatForMessage turns the exception and its inner messages into the alert text, one per
        /// line.
        /// </summary>
        public static async Task ShowError(this Page page, Exception exception)
        {
            await ShowError(page, page.Title, exception.FormatForMessage());
        }
        public static async Task ShowError(this Page page, string message)
        {
            await ShowError(page, page.Title, message);
        }
        public static async Task ShowError(this Page page, string title, string message)
        {
            var notification = DependencyService.Get<INotification>();

            await Task.Run(async () =>
            {
                await Device.InvokeOnMainThreadAsync(async () =>
                {
                    notification.PlayError();
                    notification.VibrateError();

                    await page.DisplayAlert(title, message, "OK");
                });
            });
        }
        public static async Task<bool> AskQuestion(this Page page, string question)
        {
            return await AskQuestion(page, page.Title, question);
        }
        /// <summary>
        /// A TaskCompletionSource links the fire-and-forget BeginInvokeOnMainThread back to the
        /// caller. The answer (true for Yes) or any exception from DisplayAlert is passed on to the
        /// awaited task.
        /// </summary>
        public static async Task<bool> AskQuestion(this Page page, string title, string question)
        {
            TaskCompletionSource<bool> doneSource = new TaskCompletionSource<bool>();

            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    var result = await page.DisplayAlert(title, question, "Yes", "No");
                    doneSource.SetResult(result);
                }
                catch (Exception exc) { doneSource.SetException(exc); }
            });

            return await doneSource.Task;
        }

        /// <summary>
        /// Uses the page's IsBusy flag to stop re-entry: a call made while another is running
        /// returns false without running its action. IsBusy is reset in finally, so an exception
        /// from the action still clears it before it reaches the caller.
        /// </summary>
        public static async Task<bool> TryActionAsync(this Page page, Func<Task> action)
        {
            if (page.IsBusy) return false;
            page.IsBusy = true;

            try
            {
                await action();
                return true;
            }
            finally { page.IsBusy = false; }
        }
    }
}
