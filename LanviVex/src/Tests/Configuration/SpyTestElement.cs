/*
 * Configuration element that holds one required type attribute: the type name of a spy to
 * instantiate.
 */
using System;
using System.Configuration;

namespace LanviVex.Tests.Configuration
{
    public class SpyTestElement : ConfigurationElement
    {
        [ConfigurationProperty("type", IsRequired = true)]
        public string Type
        {
            get { return (string)this["type"]; }
            set { this["type"] = value; }
        }
    }
}
