/*
 * Marker attribute with no members, usable only on classes and structs.
 */
using System;

namespace ClientTK16L
{
  [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
  public class DataAttribute : System.Attribute
  {
    public DataAttribute() {}
  }
}
