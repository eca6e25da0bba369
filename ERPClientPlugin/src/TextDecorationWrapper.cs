/*
 * Holds the five TextDecoration properties as ConditionalValue fields on a ConditionalWrapper.
 * FromDXType reads each property from an existing TextDecoration, and ToDXType writes each one
 * onto a new TextDecoration. Both conversions run through the ConditionalValue AssignFrom and
 * AssignTo methods.
 */
using System.Windows;
using System.Windows.Media;

namespace MelnoTec.DMS.ClientPlugin.ERP
{
  public class TextDecorationWrapper : ConditionalWrapper
  {
    private ConditionalValue<TextDecorationLocation> _location;
    private ConditionalValue<System.Windows.Media.Pen> _pen;
    private ConditionalValue<double> _penOffset;
    private ConditionalValue<TextDecorationUnit> _penOffsetUnit;
    private ConditionalValue<TextDecorationUnit> _penThicknessUnit;

    public ConditionalValue<TextDecorationLocation> Location
    {
      get { return _location; }
      set { _location = value; }
    }

    public ConditionalValue<System.Windows.Media.Pen> Pen
    {
      get { return _pen; }
      set { _pen = value; }
    }

    public ConditionalValue<double> PenOffset
    {
      get { return _penOffset; }
      set { _penOffset = value; }
    }

    public ConditionalValue<TextDecorationUnit> PenOffsetUnit
    {
      get { return _penOffsetUnit; }
      set { _penOffsetUnit = value; }
    }

    public ConditionalValue<TextDecorationUnit> PenThicknessUnit
    {
      get { return _penThicknessUnit; }
      set { _penThicknessUnit = value; }
    }

    /// <summary>
    /// Returns null for a null decoration; otherwise it copies Location, Pen, PenOffset,
    /// PenOffsetUnit and PenThicknessUnit from the matching dependency properties.
    /// </summary>
    public static TextDecorationWrapper FromDXType(TextDecoration td)
    {
      if (td == null) return null;
      var werte = new TextDecorationWrapper();
      werte.Location.AssignFrom(td, TextDecoration.LocationProperty);
      werte.Pen.AssignFrom(td, TextDecoration.PenProperty);
      werte.PenOffset.AssignFrom(td, TextDecoration.PenOffsetProperty);
      werte.PenOffsetUnit.AssignFrom(td, TextDecoration.PenOffsetUnitProperty);
      werte.PenThicknessUnit.AssignFrom(td, TextDecoration.PenThicknessUnitProperty);
      return werte;
    }

    /// <summary>
    /// Always builds a new TextDecoration; how each value is applied to it is left to
    /// ConditionalValue.AssignTo.
    /// </summary>
    public TextDecoration ToDXType()
    {
      var td = new TextDecoration();
      Location.AssignTo(td, TextDecoration.LocationProperty);
      Pen.AssignTo(td, TextDecoration.PenProperty);
      PenOffset.AssignTo(td, TextDecoration.PenOffsetProperty);
      PenOffsetUnit.AssignTo(td, TextDecoration.PenOffsetUnitProperty);
      PenThicknessUnit.AssignTo(td, TextDecoration.PenThicknessUnitProperty);
      return td;
    }
  }
}
