/*
 * Supplies the plugin's support details to the host, read from this assembly's attributes and
 * version, plus a fixed website address.
 */
using PaintDotNet;
using System.Reflection;
using System;

namespace PastelEffect
{
    public class PluginSupportInfo : IPluginSupportInfo
    {
        public string Author
        {
            get
            {
                // The null-forgiving operator means a missing attribute leads to a
                // NullReferenceException.
                return ((AssemblyCopyrightAttribute)GetType()
                    .Assembly.GetCustomAttribute(typeof(AssemblyCopyrightAttribute))!)
                    .Copyright;
            }
        }

        public string Copyright
        {
            get
            {
                return ((AssemblyDescriptionAttribute)GetType()
                    .Assembly.GetCustomAttribute(typeof(AssemblyDescriptionAttribute))!)
                    .Description;
            }
        }

        public string DisplayName
        {
            get
            {
                return ((AssemblyProductAttribute)GetType()
                    .Assembly.GetCustomAttribute(typeof(AssemblyProductAttribute))!)
                    .Product;
            }
        }

        public Version Version
        {
            get
            {
                return GetType().Assembly.GetName().Version!;
            }
        }

        public Uri WebsiteUri
        {
            get
            {
                return new Uri("https://ElvoZa.com/pdn");
            }
        }
    }
}
