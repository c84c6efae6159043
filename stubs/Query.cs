// Stand-in for the query engine's data-source registry. Registered data sources are the string
// values under HKEY_CURRENT_USER\Software\ReportingEngine\DataSources: the value's name is the
// data source's name and its data the configuration, such as "User ID=MANAGER;Password=secret".
using System.Collections.Generic;
using Microsoft.Win32;
using Sage.Query.Engine.Model.DataProvider;

namespace Sage.Query.Engine
{
    public class Attribute
    {
        public Attribute(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }
        public string Value { get; private set; }
    }

    public class Attributes : List<Attribute>
    {
        public void Remove(string name)
        {
            RemoveAll(attribute => attribute.Name == name);
        }
    }
}

namespace Sage.Query.Engine.Model.DataProvider
{
    public interface IDataProvider
    {
        Attributes Attributes { get; set; }
    }
}

namespace Sage.Query.Engine.Model
{
    public class RegisteredDataSource
    {
        public object Configuration { get; set; }
    }

    public class DataSourceRegistry
    {
        public const string Key = @"Software\ReportingEngine\DataSources";

        private class Provider : IDataProvider
        {
            public Attributes Attributes { get; set; }
        }

        // One provider a data source for the whole process, as every registry hands out the same.
        private static readonly Dictionary<string, IDataProvider> _providers = new Dictionary<string, IDataProvider>();

        public RegisteredDataSource GetRegistered(string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Key))
            {
                object configuration = key == null ? null : key.GetValue(name);
                return configuration == null ? null : new RegisteredDataSource { Configuration = configuration };
            }
        }

        public IDataProvider this[string name]
        {
            get
            {
                if (GetRegistered(name) == null)
                {
                    return null;
                }
                lock (_providers)
                {
                    IDataProvider provider;
                    if (!_providers.TryGetValue(name, out provider))
                    {
                        _providers[name] = provider = new Provider();
                    }
                    return provider;
                }
            }
        }
    }
}
