using UnityEngine;
using System;

// Create a custom attribute type
public class EnumBitMaskAttribute : PropertyAttribute
{
  // Store a reference to the property's type
  private Type _propType;

  public EnumBitMaskAttribute(Type propType)
  {
    _propType = propType;
  }

  public Type propType
  {
    get { return _propType; }
  }
}
