/*
 * Keeps the chain of bitmap filters chosen in configuration. On first access it scans every
 * assembly loaded at that moment for types marked with BitmapFilterAttribute and indexes them by
 * the attribute's name. AddFilter instantiates and initialises one filter per call and appends it.
 * Filter runs a bitmap through the active filters in the order they were added, and
 * BitmapPreparer.Prepare calls it on every thresholded image.
 */
using Soltazo.Kn.Trace.Server.Trace.Interfaces;
using System;
using System.Collections.Generic;

namespace Soltazo.Kn.Trace.Server.Wms
{
    class BitmapFilterManager
    {
        private static BitmapFilterManager instance;
        private Dictionary<string, Type> availableFilters = new Dictionary<string, Type>();

        private List<IBitmapFilter> activeFilters = new List<IBitmapFilter>();

        private BitmapFilterManager()
        {
            foreach (Type type in GetTypesWith<BitmapFilterAttribute>(false))
            {
                if (Attribute.IsDefined(type, typeof(BitmapFilterAttribute)))
                {
                    BitmapFilterAttribute f = (BitmapFilterAttribute)Attribute.GetCustomAttribute(type, typeof(BitmapFilterAttribute));
                    // Two types with the same attribute name make Add throw, which aborts the
                    // first access to Instance.
                    this.availableFilters.Add(f.Name, type);
                }
            }
        }

        public static BitmapFilterManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new BitmapFilterManager();
                }

                return instance;
            }
        }

        private IEnumerable<Type> GetTypesWith<TAttribute>(bool inherit) where TAttribute : System.Attribute
        {
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (var t in a.GetTypes())
                {
                    if (t.IsDefined(typeof(TAttribute), inherit))
                    {
                        yield return t;
                    }
                }
            }
        }

        public void AddFilter(string name, IDictionary<string, string> parameters)
        {
            // An unknown name throws a KeyNotFoundException here; nothing catches it on the way up
            // to Server.Start.
            var filterType = this.availableFilters[name];
            // A type that does not implement IBitmapFilter yields null and makes Init throw.
            var filter = Activator.CreateInstance(filterType) as IBitmapFilter;
            filter.Init(parameters);
            this.activeFilters.Add(filter);
        }

        /// <summary>
        /// Each filter may return a new array or the one it was given; the next filter gets
        /// whichever came back.
        /// </summary>
        public byte[][] Filter(byte[][] bitmap)
        {
            foreach (var filter in this.activeFilters)
            {
                bitmap = filter.Filter(bitmap);
            }

            return bitmap;
        }
    }
}
