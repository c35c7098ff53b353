// Stand-in for CefSharp's embedded Chromium: it renders nothing. This file holds the
// repository of .NET objects a page could call; here it only keeps them by name.
using System.Collections.Generic;

namespace CefSharp
{
    /// <summary>Objects registered for a page, by name. Thread-safe.</summary>
    public class JavascriptObjectRepository
    {
        private readonly Dictionary<string, object> objects = new Dictionary<string, object>();

        /// <summary>Registers <paramref name="value"/> under <paramref name="name"/>; a name can be registered once.</summary>
        public void Register(string name, object value, bool isAsync = false)
        {
            lock (objects)
                objects.Add(name, value);
        }

        /// <summary>The object registered under <paramref name="name"/>, or null.</summary>
        public object GetObject(string name)
        {
            lock (objects)
                return objects.TryGetValue(name, out object value) ? value : null;
        }
    }
}
