/*
 * Tags a class with a name that is set once at construction and exposed read-only through Name;
 * subclasses inherit it.
 */
using System;

namespace Soltazo.Kn.Trace.Server.Trace.Interfaces
{
  [AttributeUsage(AttributeTargets.Class, Inherited = true)]
  public class PointSetFilterAttribute : Attribute
  {
    private string name;
    public PointSetFilterAttribute(string name)
    {
      this.name = name;
    }

    public string Name
    {
      get { return name; }
    }
  }
}
