// Stand-in for DevExpress.Mvvm's Messenger: a working in-process messenger keyed by message type and recipient
// (weakly held). Only the members the projects call.

namespace DevExpress.Mvvm
{
    public interface IMessenger
    {
        void Register<TMessage>(object recipient, Action<TMessage> action);
        void Send<TMessage>(TMessage message);
        void Unregister<TMessage>(object recipient);
    }

    public class Messenger : IMessenger
    {
        public static IMessenger Default { get; set; } = new Messenger();

        private readonly List<(Type Type, WeakReference Recipient, Delegate Action)> registrations = new();

        public void Register<TMessage>(object recipient, Action<TMessage> action)
        {
            lock (registrations)
                registrations.Add((typeof(TMessage), new WeakReference(recipient), action));
        }

        public void Send<TMessage>(TMessage message)
        {
            List<Delegate> actions;
            lock (registrations)
            {
                registrations.RemoveAll(r => !r.Recipient.IsAlive);
                // a message reaches the recipients registered for its type or for one of its base types
                actions = registrations.Where(r => r.Type == typeof(TMessage) || (message != null && r.Type.IsInstanceOfType(message)))
                                       .Select(r => r.Action).ToList();
            }
            foreach (var action in actions)
            {
                if (action is Action<TMessage> typed)
                    typed(message);
                else
                    action.DynamicInvoke(message);
            }
        }

        public void Unregister<TMessage>(object recipient)
        {
            lock (registrations)
                registrations.RemoveAll(r => r.Type == typeof(TMessage) && ReferenceEquals(r.Recipient.Target, recipient));
        }
    }
}
