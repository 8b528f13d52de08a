// Replacement for the FormsToolkit package (not served here): MessagingService with the members the app
// calls, handing on to Xamarin.Forms' MessagingCenter, the service itself being the sender.
using System;
using Xamarin.Forms;

namespace FormsToolkit
{
    public class MessagingService
    {
        public static MessagingService Current { get; } = new MessagingService();

        public void Subscribe(string message, Action<MessagingService> callback) =>
            MessagingCenter.Subscribe(this, message, callback);

        public void Unsubscribe(string message) => MessagingCenter.Unsubscribe<MessagingService>(this, message);

        public void SendMessage(string message) => MessagingCenter.Send(this, message);
    }
}
