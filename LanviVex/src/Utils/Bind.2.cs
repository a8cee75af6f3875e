namespace LanviVex.Utils
{
    public class Bind<TSource, TTarget> : Bind<TSource>
    {
        private TTarget _Target;

        public Bind(Binder<TSource, TTarget> binder, TSource source, TTarget target)
            : base(binder, source)
        {
            _Target = target;
        }

        new public Binder<TSource, TTarget> Binder
        {
            get { return (Binder<TSource, TTarget>)base.Binder; }
        }

        protected override ISubscription Listen(IListenerTemplate template)
        {
            ISynchronizerTemplate syncTemplate = template as ISynchronizerTemplate;
            if (syncTemplate == null)
            {
                return base.Listen(template);
            }
            else
                return syncTemplate.Listen(Source, Target);
        }

        public TTarget Target
        {
            get { return _Target; }
        }
    }
}
