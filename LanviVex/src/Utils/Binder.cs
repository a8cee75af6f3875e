using System.Collections.ObjectModel;

namespace LanviVex.Utils
{
    /// <summary>
    /// Holds the listener templates that each bind of a source follows
    /// </summary>
    public class Binder<TSource>
    {
        private readonly ObservableCollection<IListenerTemplate> _ListenerTemplates = new ObservableCollection<IListenerTemplate>();

        public ObservableCollection<IListenerTemplate> ListenerTemplates
        {
            get { return _ListenerTemplates; }
        }

        /// <summary>
        /// Creates a bind of the source that has yet to be subscribed
        /// </summary>
        public Bind<TSource> Listen(TSource source)
        {
            return new Bind<TSource>(this, source);
        }
    }

    /// <summary>
    /// Holds the listener templates that each bind of a source and a target follows
    /// </summary>
    public class Binder<TSource, TTarget> : Binder<TSource>
    {
        /// <summary>
        /// Creates a bind of the source and target that has yet to be subscribed
        /// </summary>
        public Bind<TSource, TTarget> Listen(TSource source, TTarget target)
        {
            return new Bind<TSource, TTarget>(this, source, target);
        }
    }
}
