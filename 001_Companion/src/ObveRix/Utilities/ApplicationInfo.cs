using System.Reflection;
using System;

namespace ObveRix.Utilities
{
    internal sealed class ApplicationInfo
    {
        /// <summary>
        /// Cache for Title; null means the attribute has not been read yet.
        /// </summary>
        private static string title;
        public static string Title
        {
            get
            {
                if (title == null)
                {
                    // GetExecutingAssembly is the assembly that holds this class, so the value
                    // comes from its own attributes and not from the host program's. The getter
                    // expects AssemblyTitleAttribute to be present.
                    AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyTitleAttribute));
                    title = titleAttribute.Title;
                }
                return title;
            }
        }
        
        private static Version version;

        public static Version Version
        {
            get
            {
                if (version == null)
                {
                    // The version comes from the assembly name, in major.minor.build.revision
                    // form, and is looked up only once.
                    version = Assembly.GetExecutingAssembly().GetName().Version;
                }
                return version;
            }
        }
        
        private static string companyName;

        public static string CompanyName
        {
            get
            {
                if (companyName == null)
                {
                    AssemblyCompanyAttribute companyAttribute = (AssemblyCompanyAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyCompanyAttribute));
                    companyName = companyAttribute.Company;
                }
                return companyName;
            }
        }
        
        private static string copyright;

        public static string Copyright
        {
            get
            {
                if (copyright == null)
                {
                    AssemblyCopyrightAttribute copyrightAttribute = (AssemblyCopyrightAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyCopyrightAttribute));
                    copyright = copyrightAttribute.Copyright;
                }
                return copyright;
            }
        }
    }
}
