/*
 * Configuration section exposing a spies collection; as the default collection, its items sit
 * directly inside the section element without a spies wrapper.
 */
using System.Configuration;

using LanviVex.Utils;

namespace LanviVex.Tests.Configuration
{
    public class ZalvitecTestSection : ConfigurationSection
    {
        [ConfigurationPropertyAttribute("spies", IsDefaultCollection = true)]
        public SpyTestCollectionElement Spies
        {
            get
            {
                return (SpyTestCollectionElement)this["spies"];
            }
            set
            {
                this["spies"] = value;
            }
        }
    }
}
