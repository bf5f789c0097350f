/*
 * Gives a ListEx of Ellipsoid its own type, passing an optional capacity through to the base.
 */
namespace WelvaZo.Core {
  public class EllipsoidList : ListEx<Ellipsoid> {
    public EllipsoidList()
      : base() {
    }

    public EllipsoidList(int aCapacity)
      : base(aCapacity) {
    }
  }
}
