// Stand-in for the maker's message broker: topics inside the process. A message sent to a topic
// reaches, at once and on the sender's thread, every broker instance subscribed to that topic.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Braroro.Elvovia.TC.Libs.Messaging
{
    public class MessageEventArgs : EventArgs
    {
        public object Message { get; set; }
    }

    public interface IMessageBroker : IDisposable
    {
        event EventHandler<MessageEventArgs> MessageReceived;

        void Subscribe(string[] topics);

        bool Send(string[] topics, object message);

        bool TrySend(string[] topics, object message, out Exception exception);
    }

    internal sealed class InProcessMessageBroker : IMessageBroker
    {
        private static readonly List<InProcessMessageBroker> Subscribers = new List<InProcessMessageBroker>();

        private string[] topics = Array.Empty<string>();

        public event EventHandler<MessageEventArgs> MessageReceived;

        public void Subscribe(string[] topics)
        {
            lock (Subscribers)
            {
                this.topics = this.topics.Union(topics).ToArray();
                if (!Subscribers.Contains(this)) Subscribers.Add(this);
            }
        }

        /// <summary>
        /// True when a subscriber took the message.
        /// </summary>
        public bool Send(string[] topics, object message)
        {
            InProcessMessageBroker[] receivers;
            lock (Subscribers) receivers = Subscribers.Where(s => s.topics.Intersect(topics).Any()).ToArray();
            foreach (var receiver in receivers) receiver.MessageReceived?.Invoke(this, new MessageEventArgs { Message = message });
            return receivers.Length > 0;
        }

        public bool TrySend(string[] topics, object message, out Exception exception)
        {
            exception = null;
            try
            {
                this.Send(topics, message);
                return true;
            }
            catch (Exception ex)
            {
                exception = ex;
                return false;
            }
        }

        public void Dispose()
        {
            lock (Subscribers) Subscribers.Remove(this);
        }
    }
}
