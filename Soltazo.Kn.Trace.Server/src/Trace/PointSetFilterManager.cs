/*
 * Keeps the chain of point-set filters chosen in configuration. On first access it scans every
 * assembly loaded at that moment for types marked with PointSetFilterAttribute and indexes them by
 * the attribute's name. AddFilter creates and initialises a new instance on each call and appends
 * it. Filter passes the trace points through the active filters in the order they were added, each
 * one receiving the previous one's output.
 */
using Soltazo.Kn.Trace.Server.Trace.Interfaces;
using Soltazo.Kn.Trace.Server.Wms;
using System;
using System.Collections.Generic;

namespace Soltazo.Kn.Trace.Server.Trace
{
    class PointSetFilterManager
    {
        private static PointSetFilterManager instance;
        private Dictionary<string, Type> availableFilters = new Dictionary<string, Type>();

        private List<IPointSetFilter> activeFilters = new List<IPointSetFilter>();

        private PointSetFilterManager()
        {
            foreach (Type type in GetTypesWith<PointSetFilterAttribute>(false))
            {
                if (Attribute.IsDefined(type, typeof(PointSetFilterAttribute)))
                {
                    PointSetFilterAttribute f = (PointSetFilterAttribute)Attribute.GetCustomAttribute(type, typeof(PointSetFilterAttribute));
                    // Two types with the same attribute name make Add throw, which aborts the
                    // first access to Instance.
                    this.availableFilters.Add(f.Name, type);
                }
            }
        }

        public static PointSetFilterManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new PointSetFilterManager();
                }

                return instance;
            }
        }

        private IEnumerable<Type> GetTypesWith<TAttribute>(bool inherit) where TAttribute : System.Attribute
        {
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
            {
                // GetTypes throws when an assembly holds types that cannot be loaded, and that
                // exception also aborts the scan.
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
            // An unknown name is only logged and skipped, so a misspelled filter silently drops
            // out of the chain.
            if (!this.availableFilters.ContainsKey(name))
            {
                Console.WriteLine("PointSet filter {0} not available.", name);
                return;
            }

            var filterType = this.availableFilters[name];
            // The type needs a parameterless constructor; if it does not implement
            // IPointSetFilter, `as` yields null and Init throws a NullReferenceException.
            var filter = Activator.CreateInstance(filterType) as IPointSetFilter;
            filter.Init(parameters);
            this.activeFilters.Add(filter);

            Console.WriteLine("PointSet filter {0} added.", name);
        }

        /// <summary>
        /// With no active filters the input array is returned unchanged.
        /// </summary>
        public TracePoint[] Filter(TracePoint[] tracePoints, IPointSetFilterContext context)
        {
            foreach (var filter in this.activeFilters)
            {
                tracePoints = filter.Filter(tracePoints, context);
            }

            return tracePoints;
        }
    }
}
