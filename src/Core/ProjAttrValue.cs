/*
 * Pairs one ProjAttr with a double value in a small struct whose fields are public and writable.
 */
namespace WelvaZo.Core {
  public struct ProjAttrValue {
    public ProjAttr mAttr;
    public double   mValue;

    public ProjAttrValue(ProjAttr aAttr, double aValue) {
      mAttr = aAttr;
      mValue = aValue;
    }
  }
}
