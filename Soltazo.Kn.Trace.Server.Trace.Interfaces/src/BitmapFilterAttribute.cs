/*
 * Tags a class with a name that is set once at construction and read back through Name; subclasses
 * inherit the tag.
 */
using System;

namespace Soltazo.Kn.Trace.Server.Trace.Interfaces
{
  [AttributeUsage(AttributeTargets.Class, Inherited = true)]
  public class BitmapFilterAttribute : Attribute
  {
    private string name;
    public BitmapFilterAttribute(string name)
    {
      this.name = name;
    }

    public string Name
    {
      get { return name; }
    }
  }
}
