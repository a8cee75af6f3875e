using System;

namespace LanviVex.Resource
{
    /// <summary>
    /// Rapresents an attribute that add a resource to a resource keeper (<see cref="IResourceKeeper"/>).
    /// </summary>
    public abstract class ResourceAttribute : Attribute
    {
        private string m_Name;

        /// <summary>
        /// When implemented, must return the new <see cref="IResourceCreator"/> to instanciate when requested.
        /// </summary>
        /// <returns>resource creator</returns>
        public abstract IResourceCreator CreateResourceCreator();


        /// <summary>
        /// Adds all the resources to the specified resource keeper
        /// </summary>
        public static void AddResourceFromAttributes(IResourceKeeper keeper, System.Reflection.ICustomAttributeProvider provider)
        {
            ResourceAttribute att;
            foreach (object item in provider.GetCustomAttributes(typeof(ResourceAttribute), true))
            {
                att = (ResourceAttribute)item;
                keeper.AddResource(att.Name, att.CreateResourceCreator(), att.CreateLifeTime());
            }
        }

        public IResourceLifeTimeManager CreateLifeTime()
        {
            return (IResourceLifeTimeManager)LifeTimeManagerType.Assembly.CreateInstance(LifeTimeManagerType.FullName);
        }

        public ResourceAttribute(string name, Type lifeTimeManager)
        {
            this.Name = name;
            this.LifeTimeManagerType = lifeTimeManager;
        }

        public Type LifeTimeManagerType
        {
            get;
            set;
        }


        public string Name
        {
            get
            {
                if (m_Name == null) m_Name = string.Empty;
                return m_Name;
            }
            set
            {
                m_Name = value;
            }
        }



    }
}
