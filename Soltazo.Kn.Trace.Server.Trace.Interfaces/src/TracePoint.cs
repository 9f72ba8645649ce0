/*
 * Pairs a System.Drawing point with an integer index in a mutable value type with public fields.
 */
using System;
using System.Drawing;

namespace Soltazo.Kn.Trace.Server.Trace.Interfaces
{
  public struct TracePoint
  {
    public Point Point;
    public int Index;

    public TracePoint(Point point, int index)
    {
      this.Point = point;
      this.Index = index;
    }
  }
}
