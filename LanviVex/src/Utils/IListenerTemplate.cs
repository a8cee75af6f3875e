namespace LanviVex.Utils
{
    /// <summary>
    /// Makes subscriptions that listen to a source
    /// </summary>
    public interface IListenerTemplate
    {
        ISubscription Listen(object obj);
    }

    /// <summary>
    /// Makes subscriptions that listen to a source on behalf of a target
    /// </summary>
    public interface ISynchronizerTemplate
    {
        ISubscription Listen(object source, object target);
    }
}
