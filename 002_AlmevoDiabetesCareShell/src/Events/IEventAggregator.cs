namespace Almevo.DiabetesCare.Shell.Events
{
    /// <summary>
    /// Hands each published message to the listeners registered for its type.
    /// </summary>
    public interface IEventAggregator
    {
        void AddListener<T>(IEventListener<T> listener);

        void Publish<T>(T message);
    }
}
