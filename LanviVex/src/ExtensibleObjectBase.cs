/*
 * Lazily creates one ExtensionRepository bound to this object on the first GetExtension call and
 * reuses it for every later lookup.
 */
namespace LanviVex
{
    public class ExtensibleObjectBase : IExtensibleObject
    {
        private ExtensionRepository _Repo;

        public T GetExtension<T>()
        {
            if (_Repo == null)
            {
                _Repo = new ExtensionRepository(this);
            }

            return _Repo.GetExtension<T>();
        }
    }
}
